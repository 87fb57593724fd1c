/*
 * Hosts the form for one record and its attachments, in one of three layouts: a swipeable two-tab
 * pager, two fragments placed directly in the layout on a landscape tablet, or the form alone when
 * attachments are disabled. Each layout is driven by one FormViewModel, which is held in
 * DataContext and also in a static cache so that a recreated activity can reuse it. Methods marked
 * with Export find the form field whose ID equals the tapped view's Id. They then open an option,
 * date, time or signature dialog that writes its result back to that field. Menu items save, roll
 * back or abandon the form, and picture, video and document actions are handed to a MediaHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Services.Adapters;
using zallaLia.Mobile.Android.Services.Drawing;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Android.Views.Project.RecordDetails;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Java.Interop;

namespace zallaLia.Mobile.Android.Views.Project.Form
{
    /// <summary>
    /// NoHistory is false, so the activity stays on the back stack while another activity, such as
    /// a camera or picker, is in front of it.
    /// </summary>
    [Activity(NoHistory = false)]
    public class FormFragmentActivity : BaseMvxFragmentActivity, ActionBar.ITabListener
    {
        /// <summary>
        /// Kept so that OnOptionsItemSelected can recognise the Save item by reference.
        /// </summary>
        IMenuItem _saveMenuItem;
        /// <summary>
        /// Only created when RecordId is not zero. Otherwise it stays null, and no selected item
        /// can match it.
        /// </summary>
        IMenuItem _rollBackChanges;
        /// <summary>
        /// Static and reassigned on every OnResume. The date and time picker fragments are shown
        /// through whichever manager was stored last.
        /// </summary>
        public static AndroidX.Fragment.App.FragmentManager FragManager { get; set; }
        /// <summary>
        /// The tab order must match the pager page order: index 0 is the form and index 1 is the
        /// attachments. OnTabSelected passes the tab position straight through as the page index.
        /// </summary>
        private readonly string[] _tabNames = { "FORM", "ATTACHMENTS" };
        /// <summary>
        /// Only assigned in tab mode. In the other layouts it stays null, which is why OnResume
        /// refreshes it with a null-conditional call.
        /// </summary>
        private FormTabsPagerAdapter _adapter;
        private NestingViewPager _pager;
        /// <summary>
        /// Static, so it outlives the activity instance. OnCreate puts it back into DataContext
        /// when the activity is rebuilt from saved state.
        /// </summary>
        public static FormViewModel CachedViewModel { get; set; }
        /// <summary>
        /// Returns null when DataContext is null and throws when DataContext holds any other type.
        /// </summary>
        public FormViewModel ViewModel
        {
            get { return (FormViewModel)DataContext; }
        }
        /// <summary>
        /// Created at the end of OnCreate. OnActivityResult and the exported media actions depend
        /// on it existing by then.
        /// </summary>
        private MediaHandler _mediaHandler;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Runs on whatever DataContext holds before the cached view model is restored below.
            ViewModel?.OnViewDidLoad();

            // A non-null bundle means the activity is being recreated, so the view model cached by
            // the earlier instance replaces the current DataContext. On a first launch, the
            // current view model is cached for such a later restore.
            if (bundle != null)
            {
                DataContext = CachedViewModel;
            }
            else
            {
                CachedViewModel = ViewModel;
            }

            // The layout resource decides which fragments or pager exist. Every later FindViewById
            // and FindFragmentById call depends on this choice.
            if (ViewModel.DisableAttachments)
            {
                SetContentView(Resource.Layout.FormFragment_NoAttachments_Activity);
            }
            else
            {
                SetContentView(Resource.Layout.FormFragment_Activity);
            }

            ActionBar.Title = "New Record";

            // Tab mode is used only when the screen is not a landscape tablet and attachments are
            // enabled. Otherwise the layout already holds the fragments, and they are wired to the
            // view model directly.
            if (!ScreenUtilities.IsTabletDeviceAndLandscape(this) && !ViewModel.DisableAttachments)
            {
                ActionBar.SetHomeButtonEnabled(true);
                ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
                // Kept null in tab mode, so OnResume does not call CreatePagers on a fragment that
                // this activity never looked up.
                _recordAttachments = null;

                _pager = FindViewById<NestingViewPager>(Resource.Id.pager);
                _adapter = new FormTabsPagerAdapter(SupportFragmentManager, this);

                _pager.Adapter = _adapter;
                foreach (var tabName in _tabNames)
                {
                    ActionBar.AddTab(ActionBar.NewTab()
                        .SetText(tabName)
                        .SetTabListener(this));
                }

                // Moves the selected action bar tab when the user swipes. OnTabSelected does the
                // reverse, so the tab and the page stay in step in both directions.
                _pager.PageSelected += (object sender, ViewPager.PageSelectedEventArgs args) => ActionBar.SetSelectedNavigationItem(args.Position);
            }
            else
            {
                ((FormFragment)SupportFragmentManager.FindFragmentById(Resource.Id.Form_Fragment)).ViewModel = ViewModel;
                // In this branch the attachments fragment exists only in the layout with
                // attachments. It is looked up and given the same view model as the form fragment.
                if (!ViewModel.DisableAttachments)
                {
                    _recordAttachments = (RecordAttachmentsFragment)SupportFragmentManager.FindFragmentById(Resource.Id.Attachments_Fragment);
                    _recordAttachments.ViewModel = ViewModel;
                }
            }
            // Runs after DataContext is settled, so the view model whose attachment lists are
            // rebuilt is the one the fragments were given.
            AddedOldAttachment();
            _mediaHandler = new MediaHandler(this, ViewModel);
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Clears the list returned by Fragments before the base call saves state. The
            // null-conditionals skip this step when either value is null.
            SupportFragmentManager?.Fragments?.Clear();

            base.OnSaveInstanceState(outState);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel?.OnViewDidDisappear();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.OnViewDidAppear();
            // Refreshed here, so the picker dialogs use this activity's manager once it is back in
            // front.
            FragManager = SupportFragmentManager;
            _adapter?.Refresh();
            // Only true in the side-by-side layout with attachments, where the fragment was looked
            // up in OnCreate.
            if (_recordAttachments != null && !ViewModel.DisableAttachments)
            {
                _recordAttachments.CreatePagers();
            }
            ViewModel.UpdateOnViewRefresh();
        }

        /// <summary>
        /// Searches every field of every section; the first field whose ID equals the view Id wins,
        /// and the method returns. The list shown has a blank entry added at index 0, so the tapped
        /// index is shifted down by one. For example, tapping entry 2 selects
        /// AvailableOptionValues[1], and tapping the blank entry clears the selection with an empty
        /// array.
        /// </summary>
        [Export]
        public void ShowOptionPopup(View v)
        {
            var viewId = v.Id;
            foreach (var section in ViewModel.Sections)
            {
                foreach (var field in section.Fields)
                {
                    if (field.ID == viewId)
                    {
                        var alert = new AlertDialog.Builder(this);

                        List<string> items = field.AvailableOptionValues.Select(item => item.Description.ToString()).ToList();
                        items.Insert(0, "");
                        string[] array = items.ToArray();

                        alert.SetItems(array, (object sender, DialogClickEventArgs args) =>
                        {
                            if (args.Which == 0)
                            {
                                field.SetSelectedOptionGroupValues(new OptionGroupValueViewModel[] { });
                            }
                            else
                            {
                                field.SetSelectedOptionGroupValues(new[] { field.AvailableOptionValues[args.Which - 1] });
                            }
                        });

                        var dialog = alert.Create();
                        dialog.Show();
                        // The custom theme is applied after Show.
                        dialog.SetCustomTheme();

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// selectedThisRound starts with the options already marked Selected, and each tick toggles
        /// both this list and the option's Selected flag at once. For example, with options A, B
        /// and C and only B selected, the list starts as [B]. Tapping A gives [B, A], then tapping
        /// B gives [A], and Ok stores [A].
        /// </summary>
        [Export]
        public void ShowMultiOptionPopup(View v)
        {
            var viewId = v.Id;
            foreach (var section in ViewModel.Sections)
            {
                foreach (var field in section.Fields)
                {
                    if (field.ID == viewId)
                    {
                        var alert = new DialogBuilder(this);

                        var selectedThisRound = new List<OptionGroupValueViewModel>(field.AvailableOptionValues.Where(item => item.Selected));

                        // The labels come from each option's ToString, and the checked states come
                        // from Selected. Both arrays are built from AvailableOptionValues in the
                        // same order, so args.Which indexes either one.
                        alert.SetMultiChoiceItems(field.AvailableOptionValues.Select(item => item.ToString()).ToArray(), field.AvailableOptionValues.Select(item => item.Selected).ToArray(),
                            (object sender, DialogMultiChoiceClickEventArgs args) =>
                            {
                                var option = field.AvailableOptionValues[args.Which];

                                if (selectedThisRound.Contains(option))
                                {
                                    selectedThisRound.Remove(option);
                                }
                                else
                                {
                                    selectedThisRound.Add(option);
                                }

                                option.Selected = !option.Selected;
                            });

                        alert.SetPositiveButton("Ok", (object sender, DialogClickEventArgs args) =>
                        {
                            field.SetSelectedOptionGroupValues(selectedThisRound.ToArray());
                        });

                        // Ticks have already changed Selected on the options, so Cancel resets
                        // every option from the field's stored OptionValues.
                        alert.SetNegativeButton("Cancel", (object sender, DialogClickEventArgs args) =>
                        {
                            foreach (var option in field.AvailableOptionValues)
                            {
                                if (field.OptionValues.Contains(option))
                                {
                                    option.Selected = true;
                                }
                                else
                                {
                                    option.Selected = false;
                                }
                            }
                        });

                        var dialog = alert.Create();
                        dialog.Show();
                        dialog.SetCustomTheme();

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a date picker bound to the matching field through the static FragManager, then
        /// returns at the first match.
        /// </summary>
        [Export]
        public void ShowDatePopup(View v)
        {
            var viewId = v.Id;
            foreach (var section in ViewModel.Sections)
            {
                foreach (var field in section.Fields)
                {
                    if (field.ID == viewId)
                    {
                        new DatePickerDialogFragment(field).Show(FragManager, "datePicker");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the date popup, the loop continues after a match, so each field whose ID equals
        /// the view Id gets its own picker.
        /// </summary>
        [Export]
        public void ShowTimePopup(View v)
        {
            var viewId = v.Id;
            foreach (var section in ViewModel.Sections)
            {
                foreach (var field in section.Fields)
                {
                    if (field.ID == viewId)
                    {
                        new TimePickerDialogFragment(field).Show(FragManager, "timePicker");
                    }
                }
            }
        }

        /// <summary>
        /// Inflates a drawing surface in a dialog. Save writes the drawing to a new JPG file, named
        /// with a fresh GUID, in the app's private storage. The field then gets both that file name
        /// as StorageKey and the bytes returned by the save as Base64 text.
        /// </summary>
        [Export]
        public void ShowSignaturesPopup(View v)
        {
            var viewId = v.Id;
            foreach (var section in ViewModel.Sections)
            {
                foreach (var field in section.Fields)
                {
                    if(field.ID == viewId)
                    {
                        var alert = new DialogBuilder(this);
                        alert.SetView(LayoutInflater.Inflate(Resource.Layout.SavedGroupDrawing, null));
                        var dialog = alert.Create();
                        dialog.SetButton("Save", (object sender, DialogClickEventArgs args) =>
                        {
                            // When the drawing view cannot be found in the dialog, nothing is
                            // written, and only the failure toast is shown.
                            var drawingView = dialog.FindViewById<DrawingView>(Resource.Id.drawingView1);
                            if(drawingView != null)
                            {
                                var guid = Guid.NewGuid();
                                var file = $"{guid}.jpg";
                                var stream = OpenFileOutput(file, FileCreationMode.Private);

                                // Save writes to the stream and returns the bytes that are encoded
                                // below.
                                var data = drawingView.Save(stream);

                                field.Signature = new SignatureViewModel()
                                {
                                    StorageKey = file,
                                    EncodedImageData = Convert.ToBase64String(data)
                                };
                                Toast.MakeText(this, "Signature Saved!", ToastLength.Short).Show();
                                
                            }
                            else
                            {
                                Toast.MakeText(this, "Signature Unable to save, please try again.", ToastLength.Short).Show();
                            }
                            dialog.Dismiss();
                        });
                        dialog.SetButton2("Cancel", (object sender, DialogClickEventArgs args) =>
                        {
                            dialog.Dismiss();
                        });

                        // Sets the width to 90 percent of the screen and the height to half of
                        // that width. For example, a 1080-pixel-wide display gives 972 by 486
                        // pixels.
                        var width = (int)(ImageHelper.DisplayMetrics.WidthPixels * 0.9);
                        var height = width / 2;
                        dialog.Window.SetLayout(width, height);                        
                        dialog.Show();                        
                        dialog.Window.SetLayout(width, height);

                        // DrawingTool.Paint is a static brush shared by every drawing, and it is
                        // reset to black each time this dialog opens.
                        DrawingTool.Paint.Color = Color.Black;
                       
                    }
                }
            }
        }

        /// <summary>
        /// Only the menu from the first call is kept. The Save item is added on every call.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (_menu == null)
            {
                _menu = menu;
            }
            _saveMenuItem = menu.Add("Save").SetIcon(Resource.Drawable.ic_content_save_white_24dp);
            _saveMenuItem.SetShowAsAction(ShowAsAction.Always);

            // A non-zero RecordId marks an existing record, and only then is the rollback item
            // offered.
            if (ViewModel.RecordId != default(int))
            {
                _rollBackChanges = menu.Add("Rollback Changes").SetIcon(Resource.Drawable.ic_undo_white_24dp);
                _rollBackChanges.SetShowAsAction(ShowAsAction.Always);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // When RecordId is not zero, Rollback is executed before SubmitForm. The activity
            // closes only when ValidationResult is empty; otherwise the form stays open.
            if (item == _saveMenuItem)
            {
                if (ViewModel.RecordId != default(int))
                {
                    ViewModel.Rollback.Execute();
                }

                ViewModel.SubmitForm.Execute();

                if (!ViewModel.ValidationResult.Any())
                {
                    ViewModel.Close();
                }
            }
            else if (item == _rollBackChanges)
            {
                // The rollback item runs the view model's delete confirmation command rather than
                // Rollback.
                ViewModel.DisplayDeleteConfirmation.Execute();
            }
            else
            {
                // Any other item, including the home button enabled in tab mode, asks whether to
                // abandon changes. Yes closes the view model, and No does nothing. Every branch
                // returns true, so no item reaches base handling.
                var alert = new DialogBuilder(this);
                alert.SetMessage("Abandon changes?");
                alert.SetPositiveButton("Yes", (object sender, DialogClickEventArgs args) => ViewModel.Close());
                alert.SetNegativeButton("No", (object sender, DialogClickEventArgs args) => { });
                var dialog = alert.Create();
                dialog.Show();
                dialog.SetCustomTheme();
            }

            return true;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results from the camera, gallery or document pickers started by the media actions
            // come back here.
            _mediaHandler.OnActivity(requestCode, resultCode, data);
        }

        /// <summary>
        /// Method to take a picture !
        /// </summary>
        /// <param name="item">Item.</param>
        [Export]
        public bool TakeAPicture(IMenuItem item)
        {
            // Forwards to the MediaHandler and returns its result as the menu click result. The
            // four exported methods below do the same for their own actions.
            return _mediaHandler.TakeAPicture(item);
        }

        /// <summary>
        /// Method to take a video !
        /// </summary>
        /// <param name="item">Item.</param>
        [Export]
        public bool TakeAVideo(IMenuItem item)
        {
            return _mediaHandler.TakeAVideo(item);
        }

        /// <summary>
        /// Method to add a picture !
        /// </summary>
        /// <param name="item">Item.</param>
        [Export]
        public bool AddAPicture(IMenuItem item)
        {
            return _mediaHandler.AddAPicture(item);
        }

        /// <summary>
        /// Method to add a video !
        /// </summary>
        /// <param name="item">Item.</param>
        [Export]
        public bool AddAVideo(IMenuItem item)
        {
            return _mediaHandler.AddAVideo(item);
        }

        /// <summary>
        /// Method to add a document !
        /// </summary>
        /// <param name="item">Item.</param>
        [Export]
        public bool AddDocument(IMenuItem item)
        {
            return _mediaHandler.AddDocument(item);
        }

        /// <summary>
        /// Method to add our video popup !
        /// </summary>
        /// <param name="v">V.</param>
        [Export]
        public void ShowAddVideoPopup(View v)
        {
            // Anchored to the tapped view. Only the menu resource is inflated here; no click
            // listener is attached in this method.
            PopupMenu PopupMenuView = new PopupMenu(this, v);
            PopupMenuView.Inflate(Resource.Menu.acitivity_add_videos);

            PopupMenuView.Show();
        }

        /// <summary>
        /// Method to show our Add Photo PopMenu !
        /// </summary>
        [Export]
        public void ShowAddPhotoPopup(View v)
        {
            PopupMenu PopupMenuView = new PopupMenu(this, v);
            PopupMenuView.Inflate(Resource.Menu.acitivity_add_photos);

            PopupMenuView.Show();
        }

        /// <summary>
        /// Method to show the Add Document Popup Menu !
        /// </summary>
        [Export]
        public void ShowAddDocumentPopup(View v)
        {
            PopupMenu PopupMenuView = new PopupMenu(this, v);
            PopupMenuView.Inflate(Resource.Menu.acitivity_add_documents);

            PopupMenuView.Show();
        }

        public void OnTabReselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            
        }

        public void OnTabSelected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            // Scrolls the pager to the page with the same index as the tab, with animation.
            _pager.SetCurrentItem(tab.Position, true);
        }

        public void OnTabUnselected(ActionBar.Tab tab, FragmentTransaction ft)
        {
            
        }
        /// <summary>
        /// Assigned in OnCreateOptionsMenu and not read anywhere else in this class.
        /// </summary>
        private IMenu _menu;
        /// <summary>
        /// Stays null in tab mode and in the layout without attachments.
        /// </summary>
        private RecordAttachmentsFragment _recordAttachments;

        /// <summary>
        /// Rebuilds the Images, Videos and Documents lists, replacing each entry with a new
        /// RecordFileViewModel copied from it and keeping the original order. Each list is copied
        /// with ToList before Clear, because clearing first would leave nothing to copy. Images
        /// also get a fresh Markups collection filled with new MarkupFileViewModel copies. Videos
        /// and documents get no Markups, and only documents copy Filename.
        /// </summary>
        private void AddedOldAttachment()
        {
            if (ViewModel.Images.Any())
            {
                var oldItems = ViewModel.Images.ToList();
                ViewModel.Images.Clear();
                foreach (var image in oldItems)
                {
                    var temp = new RecordFileViewModel
                    {
                        RecordID = image.RecordID,
                        DateUploaded = image.DateUploaded,
                        IsDownloaded = image.IsDownloaded,
                        Markups = new System.Collections.ObjectModel.ObservableCollection<MarkupFileViewModel>(),
                        LargeThumbnailKey = image.LargeThumbnailKey,
                        RequireUpload = image.RequireUpload,
                        StorageKey = image.StorageKey,
                        ThumbnailKey = image.ThumbnailKey,
                        WorkflowID = image.WorkflowID,
                        RecordIsPlaceholder = image.RecordIsPlaceholder
                    };

                    if (image.Markups.Any())
                    {
                        foreach (var markup in image.Markups)
                        {
                            temp.Markups.Add(new MarkupFileViewModel
                            {
                                StorageKey = markup.StorageKey,
                                IsDownloaded = markup.IsDownloaded,
                                RequireUpload = markup.RequireUpload,
                                DateAdded = markup.DateAdded,
                                RecordFileID = markup.RecordFileID
                            });
                        }
                    }

                    ViewModel.Images.Add(temp);
                }
            }
            // Videos are copied with the same fields as images, except Markups, which are not set.
            if (ViewModel.Videos.Any())
            {
                var oldItems = ViewModel.Videos.ToList();
                ViewModel.Videos.Clear();
                foreach (var video in oldItems)
                {
                    ViewModel.Videos.Add(new RecordFileViewModel
                    {
                        RecordID = video.RecordID,
                        DateUploaded = video.DateUploaded,
                        IsDownloaded = video.IsDownloaded,
                        LargeThumbnailKey = video.LargeThumbnailKey,
                        RequireUpload = video.RequireUpload,
                        StorageKey = video.StorageKey,
                        ThumbnailKey = video.ThumbnailKey,
                        WorkflowID = video.WorkflowID,
                        RecordIsPlaceholder = video.RecordIsPlaceholder
                    });
                }
            }
            // Documents add Filename to the fields copied for videos.
            if (ViewModel.Documents.Any())
            {
                var oldItems = ViewModel.Documents.ToList();
                ViewModel.Documents.Clear();
                foreach (var document in oldItems)
                {
                    ViewModel.Documents.Add(new RecordFileViewModel
                    {
                        Filename = document.Filename,
                        RecordID = document.RecordID,
                        DateUploaded = document.DateUploaded,
                        IsDownloaded = document.IsDownloaded,
                        LargeThumbnailKey = document.LargeThumbnailKey,
                        RequireUpload = document.RequireUpload,
                        StorageKey = document.StorageKey,
                        ThumbnailKey = document.ThumbnailKey,
                        WorkflowID = document.WorkflowID,
                        RecordIsPlaceholder = document.RecordIsPlaceholder
                    });
                }
            }
        }
    }
}
