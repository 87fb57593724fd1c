/*
 * Runs a full-screen markup editor that lets the user draw over a stored record image and save the
 * drawing as a new markup file. OnViewModelSet loads the background, sizes the drawing area to fit
 * the display, and wires the tool, colour and undo buttons. OnCreate then fills that area with the
 * newest saved markup or a blank bitmap. The options menu clears the drawing, saves it, or closes
 * the view model. _width and _height are shared by all of these steps, so OnViewModelSet must run
 * before OnCreate reads them.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Android.Services.Drawing;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Java.Interop;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data;
using Cirrious.CrossCore;
using Android.Graphics.Drawables;
using System.IO;

namespace zallaLia.Mobile.Android.Views.Markup
{
    [global::Android.App.Activity(NoHistory = false)]
    public class RecordFileView : BaseMvxActivity
    {
        private DrawingView _drawingView;
        /// <summary>
        /// Hides the base ViewModel with a typed cast of DataContext, so any other view model type
        /// throws InvalidCastException on first use.
        /// </summary>
        public new RecordFileViewModel ViewModel => (RecordFileViewModel)DataContext;
        public Bitmap Markup;
        private Bitmap _background;
        private int _width;
        private int _height;
        /// <summary>
        /// Together with lastId, this lets each tool handler put the previous button back to its
        /// unselected drawable before marking the new one.
        /// </summary>
        private ImageButton _lastButton; //used to revert back to last selected button from a currently selected one.
        private int lastId; //used for above purpose

        /// <summary>
        /// Called when [create].
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            // Releases images left by an earlier instance before the layout is inflated again.
            ImageHelper.RecycleImages(this);
            ActionBar.Title = "";
            base.OnCreate(bundle);

            // Check the view model for markup.
            if (ViewModel.Markups == null)
            {
                // Gives an empty collection when the view model has none, so the save branch can
                // always call Add.
                ViewModel.Markups = new System.Collections.ObjectModel.ObservableCollection<MarkupFileViewModel>();
            }

            if (ViewModel.Markups.Any())
            {
                // Ordering by DateAdded and taking Last picks the most recent markup, which is
                // decoded at the drawing area's size.
                Markup = ImageHelper.DecodeScaledBitmap(GetFileStreamPath(ViewModel.Markups.OrderBy(markup => markup.DateAdded).Last().StorageKey).Path, _width, _height, this);
            }
            else
            {
                // With no saved markup, drawing starts on a blank bitmap at the fitted size, using
                // 16 bits per pixel.
                Markup = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb4444);
            }

            _drawingView.SetImageToDrawOn(Markup);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.recordfile_drawing_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Clears the drawing
                case Resource.Id.menu_clear:
                    // Clearing only happens after the user confirms, and the No button does
                    // nothing.
                    var dialogBuilder = new DialogBuilder(this);
                    dialogBuilder.SetMessage("Are you sure you wish to clear the markup?");
                    dialogBuilder.SetNegativeButton("No", (sender, args) => { });
                    dialogBuilder.SetPositiveButton("Yes",
                            (sender, args) =>
                            {
                                // The view lets go of the bitmap before it is freed, then gets a
                                // fresh blank bitmap of the same size, and its own drawing state
                                // is cleared.
                                _drawingView.SetImageBitmap(null);
                                Markup.CleanUpMemory(this);


                                Markup = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb4444);
                                _drawingView.SetImageBitmap(Markup);
                                _drawingView.Clear();
                            });
                    dialogBuilder.Create().Show();
                    break;

                // Copy the current bitmap that we drew on so that we can save it later as a markup!
                case Resource.Id.menu_markup:
                        
                    // A new Guid gives a unique file name in the app's private storage, and the
                    // drawing view writes its image into that stream.
                    var guid = Guid.NewGuid(); 
                    string filename = $"{guid}.png";
                    var fileStream = OpenFileOutput(filename, FileCreationMode.Private);
                    _drawingView.Save(fileStream);
                    var markupvm = new MarkupFileViewModel()
                    {
                        StorageKey = filename,
                        RequireUpload = true,
                        DateAdded = DateTime.UtcNow,
                        IsDownloaded = true,
                    };
                    // The markup is added to the in-memory list even when it cannot be stored yet.
                    ViewModel.Markups.Add(markupvm);

                    // A markup row is written and the record flagged for sync only when the record
                    // file already has a nonzero ID. With ID 0, only the in-memory list holds it.
                    if (ViewModel.ID != 0)
                    {
                        MarkupFile markup = new MarkupFile()
                        {
                            StorageKey = filename,
                            RecordFileID = ViewModel.ID,
                            DateUploaded = DateTime.UtcNow,
                            RequireUpload = true,
                            IsDownloaded = true
                        };
                        markupvm.SaveMarkupFile(markup);

                        Cirrious.CrossCore.Mvx.Resolve<IRecordRepository>().UpdateRecordRequiresSync(ViewModel.RecordID);
                    }
                    Toast.MakeText(this, "Saved", ToastLength.Short).Show();

                    // Saving also closes the editor. Like every other case, it then falls through
                    // to the base handler.
                    ViewModel.Close();
                    break;

                default:
                    // Any other menu item closes the editor without saving.
                    ViewModel.Close();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.MarkupActivity);
            _drawingView = FindViewById<DrawingView>(Resource.Id.drawingView);

            //gets the background for this drawing
            _background = global::Android.Graphics.BitmapFactory.DecodeFile(GetFileStreamPath(ViewModel.StorageKey).Path);
            var backgroundView = FindViewById<ImageView>(Resource.Id.markup_picture);
            backgroundView.SetImageBitmap(_background);

            //for the drawing area:
            if ((float)_background.Width / _background.Height > (float)WindowManager.DefaultDisplay.Width / WindowManager.DefaultDisplay.Height)
            {
                _width = WindowManager.DefaultDisplay.Width;
                _height = (int)((float)_background.Height / ((float)_background.Width / WindowManager.DefaultDisplay.Width));
            }
            else
            {
                _height = WindowManager.DefaultDisplay.Height;
                _width = (int)((float)_background.Width / ((float)_background.Height / WindowManager.DefaultDisplay.Height));
            }

            var toggleToolMenu = FindViewById<ImageButton>(Resource.Id.markup_btn_showTools);
            var usePencil = FindViewById<ImageButton>(Resource.Id.markup_btn_pencil);
            var useBrush = FindViewById<ImageButton>(Resource.Id.markup_btn_brush);
            var useCircle = FindViewById<ImageButton>(Resource.Id.markup_btn_circle);
            var useSquare = FindViewById<ImageButton>(Resource.Id.markup_btn_square);
            var toggleTextColor = FindViewById<ImageButton>(Resource.Id.markup_btn_textColor);
            var undoDrawing = FindViewById<ImageButton>(Resource.Id.markup_btn_undoDrawing);
            var redoDrawing = FindViewById<ImageButton>(Resource.Id.markup_btn_redoDrawing);

            // The brush is the button shown as selected at start, so the first tool change
            // restores its unselected image.
            _lastButton = useBrush;
            useBrush.SetImageResource(Resource.Drawable.markup_button_brush_selected);
            lastId = Resource.Drawable.markup_button_brush;

            // Opening the tools panel hides the colour panel, so at most one panel is shown at a
            // time.
            toggleToolMenu.Click += (sender, args) =>
            {
                GridLayout toolsLayout = FindViewById<GridLayout>(Resource.Id.markup_left_tools_layout);

                if (toolsLayout.Visibility == ViewStates.Gone)
                {
                    toolsLayout.Visibility = ViewStates.Visible;
                    FindViewById<GridLayout>(Resource.Id.markup_right_tools_layout).Visibility = ViewStates.Gone;
                }
                else
                {
                    toolsLayout.Visibility = ViewStates.Gone;
                }

            };

            usePencil.Click += (sender, args) =>
            {
                // Each tool button sets a fresh tool on the drawing view and then moves the
                // selected highlight from the last button to this one.
                _drawingView.DrawingTool = new Pencil();
                _lastButton.SetImageResource(lastId);
                _lastButton = usePencil;
                lastId = Resource.Drawable.markup_button_pencil;
                usePencil.SetImageResource(Resource.Drawable.markup_button_pencil_selected);
            };

            useBrush.Click += (sender, args) =>
            {
                _drawingView.DrawingTool = new Brush();
                _lastButton.SetImageResource(lastId);
                _lastButton = useBrush;
                lastId = Resource.Drawable.markup_button_brush;
                useBrush.SetImageResource(Resource.Drawable.markup_button_brush_selected);
            };

            useCircle.Click += (sender, args) =>
            {
                _drawingView.DrawingTool = new Circle();
                _lastButton.SetImageResource(lastId);
                _lastButton = useCircle;
                lastId = Resource.Drawable.markup_button_circle;
                useCircle.SetImageResource(Resource.Drawable.markup_button_circle_selected);
            };

            useSquare.Click += (sender, args) =>
            {
                _drawingView.DrawingTool = new Square();
                _lastButton.SetImageResource(lastId);
                _lastButton = useSquare;
                lastId = Resource.Drawable.markup_button_square;
                useSquare.SetImageResource(Resource.Drawable.markup_button_square_selected);
            };

            toggleTextColor.Click += (sender, args) =>
            {
                GridLayout colorLayout = FindViewById<GridLayout>(Resource.Id.markup_right_tools_layout);

                if (colorLayout.Visibility == ViewStates.Gone)
                {
                    colorLayout.Visibility = ViewStates.Visible;
                    FindViewById<GridLayout>(Resource.Id.markup_left_tools_layout).Visibility = ViewStates.Gone;
                }
                else
                {
                    colorLayout.Visibility = ViewStates.Gone;
                }

            };

            // Undo and redo are passed straight to the drawing view, which keeps the history.
            undoDrawing.Click += (sender, args) => { _drawingView.Undo(); };

            redoDrawing.Click += (sender, args) => { _drawingView.Redo(); };

            SetBoldnessLevels();
        }

        private void SetBoldnessLevels()
        {
            var thinBold = FindViewById<ImageButton>(Resource.Id.markup_btn_thinBold);
            var mediumBold = FindViewById<ImageButton>(Resource.Id.markup_btn_mediumBold);
            var thickBold = FindViewById<ImageButton>(Resource.Id.markup_btn_thickBold);

            // The button heights match the stroke widths changeBold sets for the same buttons (5,
            // 12 and 19), so each button shows how thick its line is.
            thinBold.LayoutParameters.Height = 5;
            mediumBold.LayoutParameters.Height = 12;
            thickBold.LayoutParameters.Height = 19;
        }

        protected override void OnDestroy()
        {
            // Frees bitmaps held by this activity when it is destroyed.
            ImageHelper.RecycleImages(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Export makes the method callable from Java, so layout buttons can name it as their click
        /// handler. The clicked view's Id selects the width.
        /// </summary>
        [Export]
        public void changeBold(View view)
        {

            switch (view.Id)
            {
                case Resource.Id.markup_btn_thinBold:
                    DrawingTool.Paint.StrokeWidth = 5;
                    break;
                case Resource.Id.markup_btn_mediumBold:
                    DrawingTool.Paint.StrokeWidth = 12;
                    break;
                case Resource.Id.markup_btn_thickBold:
                    DrawingTool.Paint.StrokeWidth = 19;
                    break;
            }
            // After a width is picked, the tools panel closes.
            FindViewById<GridLayout>(Resource.Id.markup_left_tools_layout).Visibility = ViewStates.Gone;

        }

        [Export]
        public void changeColor(View view)
        {
            // Ids that match no case leave the colour unchanged, but the colour panel still
            // closes.
            switch (view.Id)
            {
                case Resource.Id.markup_btn_black:
                    DrawingTool.Paint.Color = Color.Black;
                    break;
                case Resource.Id.markup_btn_blue:
                    DrawingTool.Paint.Color = new Color(0, 178, 255);
                    break;
                case Resource.Id.markup_btn_green:
                    DrawingTool.Paint.Color = new Color(159, 201, 0);
                    break;
                case Resource.Id.markup_btn_orange:
                    DrawingTool.Paint.Color = new Color(255, 161, 0);
                    break;
                case Resource.Id.markup_btn_purple:
                    DrawingTool.Paint.Color = new Color(172, 0, 238);
                    break;
                case Resource.Id.markup_btn_red:
                    DrawingTool.Paint.Color = new Color(255, 0, 6);
                    break;
                case Resource.Id.markup_btn_white:
                    DrawingTool.Paint.Color = Color.White;
                    break;
                case Resource.Id.markup_btn_yellow:
                    DrawingTool.Paint.Color = new Color(255, 232, 0);
                    break;
            }
            FindViewById<GridLayout>(Resource.Id.markup_right_tools_layout).Visibility = ViewStates.Gone;
        }
    }
}
