using System;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Services.Adapters;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Java.IO;
using Android.Content;
using Android.Net;
using AndroidX.Core.Content;
using Android.OS;
using DK.Ostebaronen.Droid.ViewPagerIndicator;

namespace zallaLia.Mobile.Android.Views.Project.RecordDetails
{
	public class RecordAttachmentsFragment : MvxFragment
	{
		private const string FontColor = "#000000";
		private const string BracketColor = "#B4B4B4";
		private ImageAdapter _imageAdapter;
		private VideoAdapter _videoAdapter;
		/// <summary>
		/// Static so the measured size outlives this fragment instance; (0, 0) means nothing has
		/// been measured yet.
		/// </summary>
		private static (int Width, int Height) _imagePagerImageDimensions = (0, 0);
		private static (int Width, int Height) _videoPagerImageDimensions = (0, 0);

		public bool IsEditMode { get; set; }

		private EventHandler<AdapterView.ItemClickEventArgs> _documentClick;

		/// <summary>
		/// Creates the fragment view.
		/// </summary>
		/// <param name="inflater">The layout inflater.</param>
		/// <param name="container">The view container.</param>
		/// <param name="savedInstanceState">The saved instance state.</param>
		/// <returns>The created view.</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Keeps this fragment instance across configuration changes, so the adapters and
			// fields below survive rotation instead of being rebuilt from scratch.
			RetainInstance = true;
			base.OnCreateView(inflater, container, savedInstanceState);
			var ignore = this.BindingInflate(Resource.Layout.RecordAttachments, null);
			return ignore;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Pagers are rebuilt on every resume, so attachments added or removed on another
			// screen show up when the user returns here.
			CreatePagers();
		}

		/// <summary>
		/// Creates the record pagers.
		/// </summary>
		public void CreatePagers()
		{
			// Frees bitmaps held by the previous pagers before new adapters load more, which keeps
			// peak image memory down.
			ImageHelper.RecycleImages(Activity);
			SetImagePager((ISaveAttachments)ViewModel);
			SetVideoPager((ISaveAttachments)ViewModel);
			SetDocumentPager((ISaveAttachments)ViewModel);
		}

		private void SetDocumentPager(ISaveAttachments viewModel)
		{
			ListView listView = View.FindViewById<ListView>(Resource.Id.lstDocuments);

			var documents = viewModel.Documents;
			listView.Adapter = new DocumentListAdapter(Activity, documents);


			var title = View.FindViewById<TextView>(Resource.Id.txtDocumentsTitle);
			var titledValue = Html.FromHtml($"<font color='{FontColor}'>{"Documents"}</font> <font color='{BracketColor}'>( </font> <font color='{FontColor}'>{viewModel.Documents.Count}</font> <font color='{BracketColor}'>)</font></font>");
			title.SetText(titledValue, TextView.BufferType.Spannable);
			// Makes sure the shared folder exists before any item is tapped; the click handler
			// calls it again before it writes.
			CreateOrGetSharedDownloadDirectory();
			// The list view stays while the pagers are rebuilt on each resume, so the handler set last time goes first.
			listView.ItemClick -= _documentClick;
			listView.ItemClick += _documentClick = (sender, args) =>
			{
				// The tapped position indexes the view model's current list, so this list and the
				// adapter's copy must stay in the same order.
				var document = viewModel.Documents.ElementAt(args.Position);
				var path = Activity.GetFileStreamPath(document.StorageKey).ToString();

				// Get the file extension and determine media type
				string fileExtension = System.IO.Path.GetExtension(path);
				string mediaType;
				switch (fileExtension.ToLower())
				{
					case ".doc":
					case ".docx":
						mediaType = "application/msword";
						break;
					case ".pdf":
						mediaType = "application/pdf";
						break;
					case ".xls":
					case ".xlsx":
						mediaType = "application/vnd.ms-excel";
						break;
					default:
						mediaType = "*/*";
						break;
				}

				// A copy that cannot be written, as when shared storage is denied or unavailable, is
				// caught below and shown as a toast.
				try
				{
					// Read the document bytes from local storage
					byte[] documentBytes = System.IO.File.ReadAllBytes(path);

					// Save the document to the shared location
					string sharedDownloadsPath = CreateOrGetSharedDownloadDirectory().Path;
					string sharedFilePath = System.IO.Path.Combine(sharedDownloadsPath, System.IO.Path.GetFileName(path));
					// Overwrites any earlier copy with the same file name, so opening the same
					// document twice leaves a single copy.
					System.IO.File.WriteAllBytes(sharedFilePath, documentBytes);

					// Make the shared file readable
					Java.IO.File downloadsDir = new Java.IO.File(sharedFilePath);
					downloadsDir.SetReadable(true);

					// The file is shared through a content URI from the app's FileProvider, whose
					// authority must be the package name plus ".fileprovider"; the folder must be one
					// that provider exposes.
					var apkURI = FileProvider.GetUriForFile(Activity.ApplicationContext, $"{Activity.ApplicationContext.PackageName}" + ".fileprovider", downloadsDir);
					// Launch an intent to open the file
					Intent intent = new Intent(Intent.ActionView);
					// GrantReadUriPermission lets the receiving app read the content URI; NewTask is
					// needed because the intent is launched with a flag meant for starting a separate
					// task.
					intent.AddFlags(ActivityFlags.GrantReadUriPermission
									 | ActivityFlags.NewDocument
									 | ActivityFlags.NewTask);
					intent.SetDataAndType(apkURI, mediaType);

					// StartActivity throws when no installed app handles the media type, which is
					// caught below and shown as a toast.
					this.StartActivity(intent);
				}
				catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
				{
					Toast.MakeText(Activity, "Unable to open the file, please try again.", ToastLength.Short).Show();
				}
				catch (Exception)
				{
					// Handle the case where no suitable app is available to open the file
					Toast.MakeText(Activity, "No Application Available to View File", ToastLength.Short).Show();
				}
			};
		}

		private Java.IO.File CreateOrGetSharedDownloadDirectory()
		{
			// Public Downloads directory plus an "zallaLia" subfolder, so the copies stay readable
			// after the app's private storage is left.
			string sharedDownloadsPath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).Path;
			string folderPath = System.IO.Path.Combine(sharedDownloadsPath, "zallaLia");

			Java.IO.File downloadsDir = new Java.IO.File(folderPath);
			if (!downloadsDir.Exists())
			{
				downloadsDir.Mkdirs();
			}

			return downloadsDir;
		}

		private void SetVideoPager(ISaveAttachments vm)
		{
			ViewPager viewPager = View.FindViewById<ViewPager>(Resource.Id.vpgVideos);
			var urls = vm.Videos;




			// Only an existing adapter can report a measured size; on the first call the
			// dimensions stay (0, 0) and the new adapter measures its own.
			if (_videoAdapter != null)
			{
				_videoAdapter.CleanUp();
				var intrinsicImageDimensions = _videoPagerImageDimensions;
				if (intrinsicImageDimensions.Width == 0 && intrinsicImageDimensions.Height == 0)
				{
					// The size is captured once and then reused, because the check above skips the
					// query after the first non-zero result.
					_videoPagerImageDimensions = _videoAdapter.GetIntrinsicImageDimensions();
				}
			}
			_videoAdapter = new VideoAdapter(vm, urls.ToArray(), Activity, this);
			// A zero width or height is never passed on, so a new adapter is only seeded with a
			// fully measured size.
			if (_videoPagerImageDimensions.Width > 0 && _videoPagerImageDimensions.Height > 0)
			{
				_videoAdapter.SetIntrinsicImageDimensions(_videoPagerImageDimensions);
			}

			viewPager.Adapter = _videoAdapter;
			CirclePageIndicator titleIndicator = View.FindViewById<CirclePageIndicator>(Resource.Id.pageIndicatorVideos);

			titleIndicator.SetViewPager(viewPager);
			titleIndicator.FillColor = Color.Argb(255, 127, 189, 117);
			titleIndicator.StrokeWidth = 0;
			titleIndicator.StrokeColor = Color.Argb(0, 0, 0, 0);

			var title = View.FindViewById<TextView>(Resource.Id.txtVideosTitle);
			var titledValue = Html.FromHtml($"<font color='{FontColor}'>{"Pictures"}</font> <font color='{BracketColor}'>( </font> <font color='{FontColor}'>{vm.Images.Count}</font> <font color='{BracketColor}'>)</font></font>");
			title.SetText(titledValue, TextView.BufferType.Spannable);
		}

		/// <summary>
		/// Refreshes the video pager.
		/// </summary>
		public void RefreshVideoPager()
		{
			var vm = (ISaveAttachments)ViewModel;

			ViewPager pager = View.FindViewById<ViewPager>(Resource.Id.vpgVideos);
			int position = pager.CurrentItem;

			// Drops every entry whose first index equals the current position; IndexOf returns the
			// first match, so duplicate entries are judged by their first occurrence.
			var files = vm.Videos.Where(x => vm.Videos.IndexOf(x) != position).ToArray();
			vm.Videos = new ObservableCollection<RecordFileViewModel>(files);

			// Hide next buttons if we no longer have any pictures.
			if (!vm.Videos.Any())
			{
				_videoAdapter.HideButtons();
			}

			// Calls OnResume so the pagers are rebuilt from the shortened list; the new adapters
			// make the pagers destroy every page of the old ones.
			OnResume();
		}

		/// <summary>
		/// Sets the images pager.
		/// </summary>
		/// <param name="vm">View Model that contains the images.</param>
		private void SetImagePager(ISaveAttachments vm)
		{
			// Set Image Pager
			ViewPager imgPager = View.FindViewById<ViewPager>(Resource.Id.imagePager);
			var urls = vm.Images.ToArray();

			if (_imageAdapter != null)
			{
				_imageAdapter.CleanUp();
				var intrinsicImageDimensions = _imagePagerImageDimensions;
				if (intrinsicImageDimensions.Width == 0 && intrinsicImageDimensions.Height == 0)
				{
					_imagePagerImageDimensions = _imageAdapter.GetIntrinsicImageDimensions();
				}
			}

			// The array is passed by ref, so the adapter may replace it; urls is not read after
			// this call.
			_imageAdapter = new ImageAdapter(vm, ref urls, Activity, this, IsEditMode);
			if (_imagePagerImageDimensions.Width > 0 && _imagePagerImageDimensions.Height > 0)
			{
				_imageAdapter.SetIntrinsicImageDimensions(_imagePagerImageDimensions);
			}

			imgPager.Adapter = _imageAdapter;

			CirclePageIndicator circleIndicator = View.FindViewById<CirclePageIndicator>(Resource.Id.imageIndicator);
			circleIndicator.SetViewPager(imgPager);
			circleIndicator.FillColor = Color.Argb(255, 127, 189, 117);
			circleIndicator.StrokeWidth = 0;
			circleIndicator.StrokeColor = Color.Argb(0, 0, 0, 0);

			var title = View.FindViewById<TextView>(Resource.Id.txtImagesTitle);
			var titledValue = Html.FromHtml($"<font color='{FontColor}'>{"Videos"}</font> <font color='{BracketColor}'>( </font> <font color='{FontColor}'>{vm.Videos.Count}</font> <font color='{BracketColor}'>)</font></font>");
			title.SetText(titledValue, TextView.BufferType.Spannable);
		}

		/// <summary>
		/// Refreshes the image pager.
		/// </summary>
		public void RefreshImagePager()
		{
			var vm = (ISaveAttachments)ViewModel;


			ViewPager pager = View.FindViewById<ViewPager>(Resource.Id.imagePager);
			int position = pager.CurrentItem;

			// Same removal as for videos: the item at the pager's current position is dropped and
			// the collection is replaced, not edited in place.
			var files = vm.Images.Where(x => vm.Images.IndexOf(x) != position).ToArray();
			vm.Images = new ObservableCollection<RecordFileViewModel>(files);

			// Hide next buttons if we no longer have any pictures.
			if (!vm.Images.Any())
			{
				_imageAdapter.HideButtons();
			}

			OnResume();
		}
	}
}
