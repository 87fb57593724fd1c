// The user's steps on the record screens, done as the Android views do them (option popups, Save menu, signature pad, camera).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Xunit;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Tests.Core.Records
{
    internal static class RecordSteps
    {
        /// <summary>The screen shown last, which must be a T.</summary>
        public static T Top<T>(this AppHarness app) => Assert.IsType<T>(app.Shown.Last());

        public static FormFieldViewModel Field(this FormViewModel form, string name) => form.Sections.SelectMany(section => section.Fields).Single(field => field.Name == name);

        /// <summary>Chooses the options by description, as the option popup does.</summary>
        public static void Pick(this FormViewModel form, string name, params string[] options)
        {
            var field = form.Field(name);
            field.SetSelectedOptionGroupValues(field.AvailableOptionValues.Where(option => options.Contains(option.Description)).ToArray());
        }

        public static void Sign(this FormViewModel form, string name) =>
            form.Field(name).Signature = new SignatureViewModel { StorageKey = name + ".jpg", EncodedImageData = Convert.ToBase64String(Image()) };

        /// <summary>The Save menu: a stored record's frames are replaced; the form closes when it passed.</summary>
        public static void Save(this FormViewModel form)
        {
            if (form.RecordId != 0)
                form.Rollback.Execute(null);
            form.SubmitForm.Execute(null);
            if (!form.ValidationResult.Any())
                form.Close();
        }

        public static FormViewModel Start(this AppHarness app, ProjectViewModel home, string workflow)
        {
            home.NewRecordViewModel.Workflows.Single(item => item.Name == workflow).ItemTappedCommand.Execute(null);
            return app.Top<FormViewModel>();
        }

        /// <summary>A new inspection of the bedroom, due in two days (at noon, so the day holds in any time zone), saved (not uploaded).</summary>
        public static void NewInspection(this AppHarness app, ProjectViewModel home, string notes) => app.Start(home, "Inspection").SaveInspection(notes);

        public static void SaveInspection(this FormViewModel form, string notes)
        {
            form.Field("Inspection date").DateTimeValue = DateTime.Today.AddDays(2).AddHours(12);
            form.Pick("Location", "Level 2 - Bedroom");
            form.Pick("Inspector", "Sam Field");
            form.Pick("Result", "Fail");
            form.Field("Notes").StringValue = notes;
            form.Save();
            Assert.Empty(form.ValidationResult);
        }

        public static IEnumerable<RecordViewModel> Rows(this RecordListViewModel list) =>
            Enumerable.Range(0, list.DataSource.GetCount()).Select(list.DataSource.GetModelAtPosition);

        /// <summary>Taps the list row of the record with this display ID; returns what it opened.</summary>
        public static T Open<T>(this AppHarness app, ProjectViewModel home, string displayID)
        {
            home.RecordListViewModel.UpdateDataSource();
            home.RecordListViewModel.Rows().Single(row => row.RecordDisplayID == displayID).ListItemTappedCommand.Execute(null);
            return app.Top<T>();
        }

        /// <summary>Uploads what SyncViewModel lists and waits for its closing alert.</summary>
        public static string Upload(this AppHarness app, ProjectViewModel home)
        {
            var alerts = app.Alerts.Count;
            home.SyncViewModel.RefreshData();
            home.SyncViewModel.StartSyncCommand.Execute(null);
            app.WaitUntil(() => app.Alerts.Count > alerts);
            return app.Alerts.Last();
        }

        /// <summary>A file the camera, the gallery or the document picker put in the app's files folder.</summary>
        public static string Media(string key)
        {
            File.WriteAllBytes(System.IO.Path.Combine(MvxFileStore.BasePath, key), Image());
            return key;
        }

        /// <summary>What the markup view draws over a photo.</summary>
        public static Stream Drawing() => new MemoryStream(Image());

        public static bool Stored(string key) => File.Exists(System.IO.Path.Combine(MvxFileStore.BasePath, key));

        public static int Count(string sql, params object[] args) => Mvx.Resolve<IDataContext>().UserDatabaseConnection.ExecuteScalar<int>(sql, args);

        public static string Text(string sql, params object[] args) => Mvx.Resolve<IDataContext>().UserDatabaseConnection.ExecuteScalar<string>(sql, args);

        private static byte[] Image()
        {
            using var stream = new MemoryStream();
            Bitmap.CreateBitmap(64, 48, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
            return stream.ToArray();
        }
    }
}
