using System;
using System.Linq;
using Xunit;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Tests.Core.Records
{
    /// <summary>Job 9: the record list of the project home, from the record cache, against the sync server.</summary>
    [Collection("Mvx")]
    public class RecordListTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void TheListPagesSortsFiltersCountsAndOpensItsRows()
        {
            var home = _app.OpenProject();
            var list = home.RecordListViewModel;
            // Last modified first; the closed DEF-3 is not listed.
            var byModified = new[] { "DEF-4", "DEF-2", "INS-2", "TASK-2", "INS-1", "DEF-1", "TASK-3", "TASK-1", "TASK-4", "UNIT-2", "UNIT-1" };
            Assert.Equal(byModified, list.Rows().Select(row => row.RecordDisplayID));
            Assert.Equal("11 RECORDS", list.RecordCountMessage);
            list.DataSource.BlockSize = 4;
            list.UpdateDataSource();
            Assert.Equal(byModified, list.Rows().Select(row => row.RecordDisplayID));

            _app.NewInspection(home, "Window latch stiff");
            list.UpdateDataSource();
            var added = list.Rows().First();
            Assert.Equal(("INS-New", RecordSyncState.PendingChanges), (added.RecordDisplayID, added.SyncState));
            // A placeholder reopens its workflow's form with what was entered; a record opens its details.
            added.ListItemTappedCommand.Execute(null);
            Assert.Equal("Window latch stiff", _app.Top<FormViewModel>().Field("Notes").StringValue);
            list.Rows().Single(row => row.RecordDisplayID == "DEF-1").ListItemTappedCommand.Execute(null);
            Assert.Equal("Cracked floor tile", _app.Top<DetailedRecordViewModel>().Description);

            // Uploaded, the inspection has its due date: the overdue records, then a section per day to come.
            _app.Upload(home);
            list.SortOptions.Single(option => option.Key == "Due Date").Value();
            Assert.True(list.ShowSections);
            Assert.Equal("12 RECORDS", list.RecordCountMessage);
            var source = list.DataSource;
            Assert.Equal(2, source.GetSectionCount());
            Assert.Equal(("Overdue Records", 7), (source.GetSectionHeader(0), source.GetNumberOfItemsInSection(0)));
            Assert.Equal((DateTime.Today.AddDays(2).ToString("dd MMMM yyyy"), 1), (source.GetSectionHeader(1), source.GetNumberOfItemsInSection(1)));
            Assert.Equal(new[] { "TASK-1", "TASK-3", "INS-1", "INS-2", "TASK-2", "DEF-2", "TASK-4", "INS-3" }, list.Rows().Take(8).Select(row => row.RecordDisplayID));
            list.SortOptions.Single(option => option.Key == "Date Modified").Value();
            Assert.False(list.ShowSections);
            Assert.Equal("INS-3", list.Rows().First().RecordDisplayID);
        }
    }
}
