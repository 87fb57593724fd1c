/*
 * A ViewPager adapter that shows each stored video as a page holding a full-screen thumbnail
 * image; tapping a page copies the video to a cache folder and opens it in an external player
 * through a FileProvider URI. SetPrimaryItem, which the pager calls for the current page, rewires
 * the shared delete button to a confirmation dialog that deletes that video's attachment and then
 * asks the attachments fragment to refresh the pager. The first page's measured size is kept by a
 * layout-change handler and used to set the pager's height whenever later pages are created.
 * CleanUp runs before each rewiring so that earlier click and layout handlers are detached.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using Java.IO;
using Java.Lang;
using zallaLia.Mobile.Android.Views.Project.RecordDetails;

namespace zallaLia.Mobile.Android.Services.Adapters
{
    public class VideoAdapter : PagerAdapter
    {
        /// <summary>
        /// Video files in pager order; a page position indexes this array, and Count is its length.
        /// </summary>
        private readonly RecordFileViewModel[] _files;
        private readonly global::Android.App.Activity _activity;
        /// <summary>
        /// Either a detailed record view model or a form view model; SetPrimaryItem chooses the
        /// delete behaviour by its runtime type.
        /// </summary>
        private readonly ISaveAttachments _vm;
        /// <summary>
        /// The fragment whose video pager is rebuilt after a deletion.
        /// </summary>
        private RecordAttachmentsFragment _recordAttachment;
        /// <summary>
        /// The click handler last added to the delete button, kept so CleanUp can remove it before
        /// a new one is added.
        /// </summary>
        private System.EventHandler _lastDeleteImageButtonClick;
        private ImageButton _deleteButton;
        /// <summary>
        /// Looked up again each time a page is created; SetPageDimensions resizes it.
        /// </summary>
        private ViewPager _pager;
        /// <summary>
        /// The page at position 0, whose layout changes feed _intrinsicImageDimensions.
        /// </summary>
        private ImageView _firstImageView;
        private ImageView _playButtonView;
        /// <summary>
        /// Last nonzero height and width measured on the first page; (0,0) means nothing has been
        /// measured yet, so new pages leave the pager's height alone.
        /// </summary>
        private (int height, int width) _intrinsicImageDimensions = (0,0);

        public override int Count => _files.Count();

        /// <summary>
        /// Pages are the ImageViews returned from InstantiateItem, so a view matches its key object
        /// only by reference.
        /// </summary>
        public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object object1)
        {
            return view == object1;
        }

        public VideoAdapter(ISaveAttachments viewModel, RecordFileViewModel[] files, global::Android.App.Activity activity, RecordAttachmentsFragment recordAttachment)
        {
            _files = files;
            _activity = activity;
            _vm = viewModel;
            _recordAttachment = recordAttachment;
        }

        /// <summary>
        /// Builds the page for one video: an ImageView showing a thumbnail of the file stored under
        /// its StorageKey in the app's private files.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(global::Android.Views.View container, int position)
        {
            var imageView = new ImageView(_activity);
            imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            var filePath = _activity.GetFileStreamPath(_files[position].StorageKey).ToString();
            Bitmap thumbNail = ThumbnailUtils.CreateVideoThumbnail(filePath, ThumbnailKind.FullScreenKind);
            imageView.SetImageBitmap(thumbNail);
            var id = container.Id;
            // The pager is found in the activity by the container's id rather than by casting the
            // container.
            this._pager = this._activity.FindViewById<ViewPager>(id);
            // Once the first page has been measured, every new page sets the pager's height to
            // that stored height.
            if (this._intrinsicImageDimensions.height > 0 && this._intrinsicImageDimensions.width > 0)
            {
                this.SetPageDimensions(this._intrinsicImageDimensions);
            }
            
            ((ViewGroup)_pager).AddView(imageView, 0);
            // Each page captures its own file path, so a tap plays that page's video.
            imageView.Click += (sender, args) =>
            {
                OnVideoViewClick(filePath);
            };
            return imageView;
        }

        /// <summary>
        /// Rewires the shared delete button to act on this position whenever the pager changes its
        /// current page.
        /// </summary>
        public override void SetPrimaryItem(global::Android.Views.View container, int position, Java.Lang.Object @object)
        {
            var imageView = @object as ImageView;
            if (imageView == null)
            {
                return;
            }
            // Earlier delete-click and layout handlers are removed first, so repeated calls do not
            // stack handlers.
            this.CleanUp();
            if (position == 0)
            {
                //first
                this._firstImageView = imageView;
                if (this._firstImageView != null)
                {
                    // Removing before adding keeps a single ResizeHandler attached even when
                    // position 0 becomes primary many times.
                    this._firstImageView.LayoutChange -= new EventHandler<View.LayoutChangeEventArgs>(this.ResizeHandler);
                    this._firstImageView.LayoutChange += new EventHandler<View.LayoutChangeEventArgs>(this.ResizeHandler);
                }
            }
            base.SetPrimaryItem(container, position, @object);
            // The buttons are looked up from the root view because they sit outside the page
            // itself.
            this._deleteButton = container.RootView.FindViewById<ImageButton>(Resource.Id.recordDetailedEditDelete);
            this._playButtonView = container.RootView.FindViewById<ImageView>(Resource.Id.playCircle);
            // Both buttons are made visible first; the view model checks below may then hide
            // delete again.
            this.ShowButtons();
            var activity = this._vm as DetailedRecordViewModel;
            // In a record details view the delete button is hidden and no dialog is built.
            if (activity != null)
            {
                this._deleteButton.Visibility = ViewStates.Gone;
            }
            else
            {
                var alert = this._vm as FormViewModel;
                if (alert != null)
                {
                    // For a form whose record is not a placeholder, delete is hidden, but the
                    // dialog and handler below are still built.
                    if (!alert.WorkflowContext.Record.IsPlaceholder)
                    {
                        this._deleteButton.Visibility = ViewStates.Gone;
                    }

                    var builder = new AlertDialog.Builder(this._activity);
                    AlertDialog alert1 = builder.Create();
                    alert1.SetTitle("Delete Video");
                    alert1.SetMessage("Are you sure you want to delete this video?");
                    // On Yes, the attachment is deleted by the form's record id and this file's
                    // storage key, the file entry is stamped with the record and workflow ids, and
                    // the pager is refreshed.
                    alert1.SetButton("Yes", (sender, args) =>
                    {
                        Mvx.Resolve<IAttachmentRepository>()
                            .DeletePhoto(new RecordFileViewModel
                            {
                                RecordID = alert.RecordId,
                                StorageKey = this._files[position].StorageKey
                            });

                        this._files[position].RecordID = alert.RecordId;
                        this._files[position].WorkflowID = alert.WorkflowContext.Record.WorkflowVersion.WorkflowID;

                        // The refresh is posted to the main thread because Android views may only
                        // be changed there.
                        MainThread.InvokeOnMainThreadAsync(
                            () => { this._recordAttachment.RefreshVideoPager(); });
                    });
                    alert1.SetButton2("No", (sender, args) => { });

                    // The dialog opens only while the adapter still has files; the handler is
                    // stored so CleanUp can detach it on the next call.
                    _lastDeleteImageButtonClick = (sender, args) =>
                    {
                        if (this._files.Any())
                        {
                            alert1.Show();
                        }
                    };
                }   
            }
            // Attached only after CleanUp has removed the previous handler.
            this._deleteButton.Click += _lastDeleteImageButtonClick;
        }

        /// <summary>
        /// The private file is copied to the app's cache folder and shared through the
        /// FileProvider, because the video app cannot read the app's private storage.
        /// </summary>
        private void OnVideoViewClick(string filePath)
        {
            var file = this.CreateTemporaryFile(filePath);
            // The authority is the package name plus ".fileprovider", and it has to match the
            // FileProvider declared for the app or the call fails.
            var uri = FileProvider.GetUriForFile(_activity.ApplicationContext, _activity.ApplicationContext.PackageName + ".fileprovider", file);
            var intent = new Intent(Intent.ActionView);
            // Lets the player read this one URI without getting access to other app files.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetDataAndType(uri, "video/*");
            _activity.StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// Copies the private video into the shared cache folder and returns the copy; any failure
        /// is rethrown with the target path, or "Null" if the path was not yet built, and the first
        /// exception kept as inner.
        /// </summary>
        private Java.IO.File CreateTemporaryFile(string inputFilePath)
        {
            string outputFilePath = null;
            try
            {
                var inStream = new FileInputStream(inputFilePath);
                // The copy keeps the video's file name, so playing it again overwrites its one
                // copy.
                outputFilePath = System.IO.Path.Combine(CreateOrGetSharedDownloadDirectory().Path, System.IO.Path.GetFileName(inputFilePath));
                var outStream = new FileOutputStream(outputFilePath);
                JavaStreamCopy(inStream, outStream);
                inStream.Close();
                outStream.Close();
            }
            catch (System.Exception ex)
            {
                throw new System.Exception($"{GetType().Name} : CreateTemporaryImage() : Could not create a shared copy of the video for the Video app at {outputFilePath ?? "Null"} : {ex.Message}", ex);
            }

            return new Java.IO.File(outputFilePath);
        }

        /// <summary>
        /// Copies in 1 KB chunks until Read returns -1 at the end of the stream; a 3000-byte file
        /// is written as 1024, 1024 and 952 bytes.
        /// </summary>
        private void JavaStreamCopy(FileInputStream inStream, FileOutputStream outStream)
        {
            byte[] buffer = new byte[1024];
            int read;

            while ((read = inStream.Read(buffer)) > 0)
            {
                outStream.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Returns the "zallaLia" folder under the app's cache directory, creating it and any
        /// missing parents on first use.
        /// </summary>
        private Java.IO.File CreateOrGetSharedDownloadDirectory()
        {
            var cacheStoragePath = _activity.CacheDir;
            var zallaLiaAppCachePath = "zallaLia";
            var zallaLiaAppCacheFolder = new Java.IO.File(cacheStoragePath.Path, zallaLiaAppCachePath);
            if (zallaLiaAppCacheFolder.Exists() == false)
                zallaLiaAppCacheFolder.Mkdirs();

            return zallaLiaAppCacheFolder;
        }

        /// <summary>
        /// Removes a page that has left the pager's range; if its drawable is a layer list, each
        /// layer's bitmap is recycled first.
        /// </summary>
        public override void DestroyItem(global::Android.Views.View container, int position, Java.Lang.Object object1)
        {
            var id = container.Id;
            ViewPager viewPager = this._activity.FindViewById<ViewPager>(id);
            if (((ImageView) object1).Drawable is LayerDrawable drawable)
            {
                for (var i = 0; i < drawable.NumberOfLayers; i++)
                {
                    var bit = (drawable.GetDrawable(i) as BitmapDrawable).Bitmap;
                    if (bit != null && !bit.IsRecycled)
                        bit.Recycle();
                }
                System.GC.Collect();
            }
            //detach resize handler
            this._firstImageView.LayoutChange -= new EventHandler<View.LayoutChangeEventArgs>(this.ResizeHandler);
            viewPager.RemoveView((ImageView)object1);
        }

        /// <summary>
        /// Keeps the last nonzero size of the first page: if a layout pass reports a height of 0,
        /// the stored height stays, so 600 followed by 0 leaves 600.
        /// </summary>
        public void ResizeHandler(object sender, View.LayoutChangeEventArgs e)
        {
            //changes to a non-zero height and width
            this._intrinsicImageDimensions.height = this._firstImageView.Height > 0 ? this._firstImageView.Height : this._intrinsicImageDimensions.height;
            this._intrinsicImageDimensions.width = this._firstImageView.Width > 0 ? this._firstImageView.Width : this._intrinsicImageDimensions.width;
        }

        /// <summary>
        /// Detaches the delete handler and the first page's resize handler; SetPrimaryItem calls it
        /// before it rewires them.
        /// </summary>
        public void CleanUp()
        {
            if (this._deleteButton != null)
            {
                this._deleteButton.Click -= this._lastDeleteImageButtonClick;
            }
            //detach first image view
            if (this._firstImageView != null)
            {
                this._firstImageView.LayoutChange -= new EventHandler<View.LayoutChangeEventArgs>(this.ResizeHandler);
            }
        }

        /// <summary>
        /// Hides delete while keeping its space, removes play from the layout, and shrinks the
        /// pager to height 0.
        /// </summary>
        public void HideButtons()
        {
            if (this._deleteButton != null)
            {
                this._deleteButton.Visibility = ViewStates.Invisible;
            }

            if (this._playButtonView != null)
            {
                this._playButtonView.Visibility = ViewStates.Gone;
            }

            this.SetPageDimensions((0, 0));
        }

        public void ShowButtons()
        {
            if (this._deleteButton != null)
            {
                this._deleteButton.Visibility = ViewStates.Visible;
            }
            if (this._playButtonView != null)
            {
                this._playButtonView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Reads the first page's current size rather than the stored one, giving (0,0) when there
        /// is no first page.
        /// </summary>
        public (int height, int width) GetIntrinsicImageDimensions()
        {
            return (
                height: this._firstImageView != null ? this._firstImageView.Height : 0,
                width: this._firstImageView != null ? this._firstImageView.Width : 0
            );
        }

        /// <summary>
        /// Replaces the stored size; a nonzero pair makes later InstantiateItem calls resize the
        /// pager.
        /// </summary>
        public void SetIntrinsicImageDimensions((int height, int width) dimensions)
        {
            this._intrinsicImageDimensions = dimensions;
        }

        /// <summary>
        /// Applies only the height, ignoring the width, and does nothing until a page has set
        /// _pager.
        /// </summary>
        public void SetPageDimensions((int height, int width) dimensions)
        {
            if (this._pager != null)
            {
                ViewGroup.LayoutParams viewLayoutParams = ((View)this._pager).LayoutParameters;
                viewLayoutParams.Height = dimensions.height;
                ((View)this._pager).LayoutParameters = viewLayoutParams;
            }
        }
    }
}
