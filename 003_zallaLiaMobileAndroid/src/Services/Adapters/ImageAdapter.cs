/*
 * Feeds a ViewPager with pages that each show a stored photo, layered with its newest markup when
 * one exists, and binds one shared set of action buttons (markup, overlay toggle, delete, rotate)
 * to whichever page becomes primary. InstantiateItem builds a screen-scaled layered drawable for a
 * page. SetPrimaryItem first detaches the previous button handlers through CleanUp, then creates
 * new handlers tied to the current position and attaches them. Tapping a page writes a full-size
 * combined JPEG to a public Downloads folder and opens it in an external viewer through a
 * FileProvider URI. The first page's measured size is captured by a layout listener and reused to
 * set the pager's height.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using Cirrious.CrossCore;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Android.Views.Project.RecordDetails;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using AView = Android.Views.View;

namespace zallaLia.Mobile.Android.Services.Adapters
{
	public class ImageAdapter : PagerAdapter
	{
		/// <summary>
		/// Positions index this array directly. The delete handler and the rotate handler both
		/// change its elements in place.
		/// </summary>
		private readonly Core.ViewModels.Forms.RecordFileViewModel[] _files;
		private readonly Activity _activity;
		/// <summary>
		/// Target height in pixels for the on-screen decode. It is paired with the display width in
		/// CreateScaledLayer.
		/// </summary>
		private const int ImageHeight = 380;
		private readonly ISaveAttachments _vm;
		private bool _isEditMode;
		private RecordAttachmentsFragment _recordAttachment;

		/// <summary>
		/// These fields are static, so all adapter instances share them. CleanUp can only detach a
		/// delegate if the same instance is still stored here, which is why each handler is saved
		/// before it is attached.
		/// </summary>
		static EventHandler _lastMarkupButtonClick;
		static EventHandler _lastToggleButtonClick;
		static EventHandler _lastDeleteImageButtonClick;
		static EventHandler _lastRotateImageButtonClick;
		private ImageButton markupButton;
		private ImageButton toggleButton;
		private ImageButton deleteButton;
		private ImageButton rotateButton;
		private ViewPager _pager;
		private ImageView _firstImageView;
		(int, int) _intrinsicImageDimensions = (0, 0);

		public override int Count
		{
			get { return _files.Count(); }
		}

		public override bool IsViewFromObject(AView view, Java.Lang.Object object1)
		{
			// InstantiateItem returns the ImageView itself as the page key, so identity comparison
			// is enough here.
			return view == object1;
		}

		/// <summary>
		/// The ref array is copied into a field. Later reassignment of the caller's variable is not
		/// seen, but changes to its elements are shared both ways.
		/// </summary>
		public ImageAdapter(ISaveAttachments vm, ref Core.ViewModels.Forms.RecordFileViewModel[] files, Activity activity, RecordAttachmentsFragment recordAttachment, bool isEditMode)
		{
			_files = files;
			_activity = activity;
			_vm = vm;
			_isEditMode = isEditMode;
			_recordAttachment = recordAttachment;
		}

		public override Java.Lang.Object InstantiateItem(AView container, int position)
		{
			var imageView = new ImageView(_activity);
			imageView.SetScaleType(ImageView.ScaleType.FitCenter);
			var layerDrawable = CreateScaledLayer(position);

			imageView.SetImageDrawable(layerDrawable);

			int pagerID = container.Id;
			// The pager is looked up again by the container's id for every page, and _pager keeps
			// the latest one.
			_pager = _activity.FindViewById<ViewPager>(pagerID);
			// The stored height is applied only when both dimensions are known.
			if (_intrinsicImageDimensions.Item1 > 0 && _intrinsicImageDimensions.Item2 > 0)
			{
				SetPageDimensions(_intrinsicImageDimensions);
			}
			_pager.AddView(imageView, 0);
			// The lambda captures position, so tapping this view always opens the file at that
			// index.
			imageView.Click += (sender, args) => OnImageViewClick(position, imageView);

			return imageView;
		}

		public override void SetPrimaryItem(global::Android.Views.View container, int position, Java.Lang.Object @object)
		{
			if (!(@object is ImageView imageView))
			{
				return;
			}

			// Without this step, every primary change would add another handler to the shared
			// buttons, and one click would act on several pages.
			CleanUp();
			// Only the page at position 0 measures size. Removing ResizeHandler before adding it
			// keeps it from being registered twice.
			if (position == 0)
			{
				_firstImageView = imageView;
				if (_firstImageView != null)
				{
					_firstImageView.LayoutChange -= ResizeHandler;
					_firstImageView.LayoutChange += ResizeHandler;
				}
			}

			base.SetPrimaryItem(container, position, @object);
			// The buttons are found from the root view, so they sit outside the pager and all
			// pages share them.
			markupButton = container.RootView.FindViewById<ImageButton>(Resource.Id.markupButton);
			toggleButton = container.RootView.FindViewById<ImageButton>(Resource.Id.toggleBtn);
			deleteButton = container.RootView.FindViewById<ImageButton>(Resource.Id.deleteImageButton);
			rotateButton = container.RootView.FindViewById<ImageButton>(Resource.Id.rotateImageButton);

			// All four buttons are made visible first, and the checks below then hide the ones
			// that do not apply. Reordering these steps would undo the hiding.
			ShowButtons();

			if (_isEditMode)
				rotateButton.Visibility = ViewStates.Gone;

			// In this branch, and when _vm is not a FormViewModel, the delete and rotate handler
			// fields are not reassigned. They keep whatever delegate was last stored.
			if (_vm is DetailedRecordViewModel)
			{
				deleteButton.Visibility = ViewStates.Gone;
			}
			else
			{
				var vm = _vm as Core.ViewModels.FormViewModel;

				if (vm != null)
				{
					// The delete button stays visible only for placeholder records.
					if (!vm.WorkflowContext.Record.IsPlaceholder)
						deleteButton.Visibility = ViewStates.Gone;

					var alertDialogBuilder = new AlertDialog.Builder(_activity);
					var alert = alertDialogBuilder.Create();
					alert.SetTitle("Delete Image");
					alert.SetMessage("Are you sure you want to delete this image?");

					alert.SetButton("Yes", (sender, args) =>
					{
						// A new RecordFileViewModel carrying only RecordID and StorageKey
						// identifies the photo to delete.
						Mvx.Resolve<IAttachmentRepository>().DeletePhoto(new Core.ViewModels.Forms.RecordFileViewModel
						{
							RecordID = vm.RecordId,
							StorageKey = _files[position].StorageKey
						});

						_files[position].RecordID = vm.RecordId;
						_files[position].WorkflowID = vm.WorkflowContext.Record.WorkflowVersion.WorkflowID;

						// The fragment rebuilds the pager on the main thread once the deletion is
						// done.
						MainThread.InvokeOnMainThreadAsync(() =>
						{
							_recordAttachment.RefreshImagePager();
						});
					});

					alert.SetButton2("No", (sender, args) => { });
					_lastDeleteImageButtonClick = (sender, args) =>
					{
						// The dialog is shown only while the pager still has pages.
						if (Count > 0)
							alert.Show();
					};

					_lastRotateImageButtonClick = (sender, args) =>
					{
						// This assumes the layer layout built by CreateScaledLayer: layer 0 is the
						// photo and optional layer 1 is the markup, both BitmapDrawables.
						var layerDrawable1 = imageView.Drawable as LayerDrawable;
						var bitmap1 = (layerDrawable1.GetDrawable(0) as BitmapDrawable).Bitmap;

						Bitmap bitmap2 = null;
						if (layerDrawable1.NumberOfLayers == 2)
						{
							bitmap2 = (layerDrawable1.GetDrawable(1) as BitmapDrawable).Bitmap;
						}

						// The photo and its latest markup are rotated and saved together so the
						// overlay stays aligned with the photo. Both files are overwritten in
						// storage from their full-size decodes, not from the screen-scaled copies.
						bitmap1 = bitmap1.Rotate(AttachmentRotationDirection.Right);
						ImageHelper.SaveImage(_files[position].StorageKey, BitmapFactory.DecodeFile(_activity.GetFileStreamPath(_files[position].StorageKey).ToString()).Rotate(AttachmentRotationDirection.Right));

						var drawables = new List<Drawable> { new BitmapDrawable(bitmap1) };

						if (bitmap2 != null)
						{
							bitmap2 = bitmap2.Rotate(AttachmentRotationDirection.Right);
							// The newest markup by DateAdded is chosen, which is the same one
							// CreateScaledLayer placed as layer 1.
							var markupKey = _files[position].Markups.OrderBy(mu => mu.DateAdded).Last().StorageKey;
							ImageHelper.SaveImage(markupKey, BitmapFactory.DecodeFile(_activity.GetFileStreamPath(markupKey).ToString()).Rotate(AttachmentRotationDirection.Right));
							drawables.Add(new BitmapDrawable(bitmap2));
						}

						// The photo stays below the markup, so the toggle handler still finds the
						// overlay at index 1.
						imageView.SetImageDrawable(new LayerDrawable(drawables.ToArray()));
					};
				}
			}

			// The toggle button appears only when markups exist, overriding the earlier
			// ShowButtons.
			if (_files[position].Markups != null && _files[position].Markups.Any())
			{
				toggleButton.Visibility = ViewStates.Visible;
			}
			else
			{
				toggleButton.Visibility = ViewStates.Gone;
			}

			_lastMarkupButtonClick = (sender, args) =>
			{
				// This page's file is registered with the presenter under the RecordFileViewModel
				// type before the file's tapped command runs.
				Mvx.Resolve<ICustomPresenter>().RegisterRequests(typeof(Core.ViewModels.Forms.RecordFileViewModel), _files[position]);
				_files[position].RecordFileTappedCommand.Execute(null);
			};

			_lastToggleButtonClick = (sender, args) =>
			{
				// Layer 1 flips between shown and hidden. Both the visibility flag and the alpha
				// (0 or 255) change, and IsVisible is the state read on the next tap.
				var layerDrawable = imageView.Drawable as LayerDrawable;
				if(layerDrawable != null && layerDrawable.NumberOfLayers > 1)
                {
					if (layerDrawable.GetDrawable(1).IsVisible)
					{
						layerDrawable.GetDrawable(1).SetVisible(false, false);
						layerDrawable.GetDrawable(1).SetAlpha(0);
					}
					else
					{
						layerDrawable.GetDrawable(1).SetVisible(true, false);
						layerDrawable.GetDrawable(1).SetAlpha(255);
					}
				}
			};

			// The delegates just stored in the static fields are attached, so CleanUp can remove
			// these exact instances later.
			markupButton.Click += _lastMarkupButtonClick;
			toggleButton.Click += _lastToggleButtonClick;
			deleteButton.Click += _lastDeleteImageButtonClick;
			rotateButton.Click += _lastRotateImageButtonClick;
		}

		private void OnImageViewClick(int position, ImageView imageView)
		{
			// The photo is decoded at full size here, unlike the screen-scaled page copy.
			var bitmap = BitmapFactory.DecodeFile(_activity.GetFileStreamPath(_files[position].StorageKey).ToString());
			var combined = CombineImages(position, bitmap);
			var imageFile = CreateTemporaryImage(combined);

			// The authority is the package name plus ".fileprovider", and it must match the
			// provider declared by the app.
			var uri = FileProvider.GetUriForFile(_activity.ApplicationContext,
				$"{_activity.ApplicationContext.PackageName}.fileprovider",
				imageFile);

			var intent = new Intent(Intent.ActionView);
			// This lets the receiving viewer read the content URI.
			intent.AddFlags(ActivityFlags.GrantReadUriPermission);
			intent.SetDataAndType(uri, "image/jpg");

			_activity.StartActivityForResult(intent, 0);
		}

		private Java.IO.File CreateTemporaryImage(Bitmap combined)
		{
			string filePath = null;
			try
			{
				// A new GUID name is used on every tap, for example Download/zallaLia/<guid>.jpg,
				// so each view writes a separate file.
				filePath = System.IO.Path.Combine(CreateOrGetSharedDownloadDirectory().Path, $"{System.Guid.NewGuid()}.jpg");
				using (var fileStream = new FileStream(filePath, FileMode.OpenOrCreate))
				{
					// The image is written as JPEG at quality 90.
					combined.Compress(Bitmap.CompressFormat.Jpeg, 90, fileStream);
				}
			}
			catch (System.Exception e)
			{
				// The wrapped exception names the path, or "Null" when the failure happened before
				// the path was built.
				throw new System.Exception($"{GetType().Name} : CreateTemporaryImage() : Could not create a public copy of the picture for the Camera app at {filePath ?? "Null"} : {e.Message}", e);
			}

			return new Java.IO.File(filePath);
		}

		private Java.IO.File CreateOrGetSharedDownloadDirectory()
		{
			// The folder is a "zallaLia" subfolder of the public Downloads directory.
			var downloadsDir = new Java.IO.File(global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).Path, "zallaLia");

			if (!downloadsDir.Exists())
			{
				downloadsDir.Mkdirs();
			}

			return downloadsDir;
		}

		private Bitmap CombineImages(int position, Bitmap bitmap)
		{
			Bitmap combined = null;
			if (_files[position].Markups != null && _files[position].Markups.Any())
			{
				// The newest markup is decoded at the photo's full width and height, so the
				// overlay lines up when the two are combined.
				var markup = ImageHelper.DecodeScaledBitmap(_activity.GetFileStreamPath(_files[position].Markups.OrderBy(mu => mu.DateAdded).Last().StorageKey).ToString(), bitmap.Width, bitmap.Height, _activity, true);
				combined = ImageHelper.Combine(bitmap, markup);
			}
			else
			{
				// Without markups, the same bitmap is returned unchanged.
				combined = bitmap;
			}

			return combined;
		}

		private LayerDrawable CreateScaledLayer(int position)
		{
			var bitmap = ImageHelper.DecodeScaledBitmap(_activity.GetFileStreamPath(_files[position].StorageKey).ToString(), ImageHelper.DisplayMetrics.WidthPixels, ImageHeight, _activity, false);
			var drawables = new List<Drawable> { new BitmapDrawable(bitmap) };

			if (_files[position].Markups != null && _files[position].Markups.Any())
			{
				var markup = ImageHelper.DecodeScaledBitmap(_activity.GetFileStreamPath(_files[position].Markups.OrderBy(mu => mu.DateAdded).Last().StorageKey).ToString(), ImageHelper.DisplayMetrics.WidthPixels, ImageHeight, _activity, false);
				drawables.Add(new BitmapDrawable(markup));
			}

			// Layer order is photo first, then markup. The rotate and toggle handlers depend on
			// this order.
			return new LayerDrawable(drawables.ToArray());
		}

		public override void DestroyItem(AView container, int position, Java.Lang.Object object1)
		{
			int pagerID = container.Id;
			var pager = _activity.FindViewById<ViewPager>(pagerID);

			// Each layer's bitmap is recycled so its memory is freed when the page leaves, and a
			// collection is then requested.
			if (((ImageView)object1).Drawable is LayerDrawable)
			{
				var layerDrawable = ((ImageView)object1).Drawable as LayerDrawable;
				for (int i = 0; i < layerDrawable.NumberOfLayers; i++)
				{
					Bitmap bitmap = (layerDrawable.GetDrawable(i) as BitmapDrawable).Bitmap;

					if (bitmap != null && !bitmap.IsRecycled)
					{
						bitmap.Recycle();
					}

				}
				GC.Collect();
			}

			// The resize listener is removed from the first page whichever position is being
			// destroyed.
			_firstImageView.LayoutChange -= ResizeHandler;
			pager.RemoveView((ImageView) object1);
		}

		public void ResizeHandler(object sender, AView.LayoutChangeEventArgs e)
		{
			// Item1 is height and Item2 is width. A zero measurement keeps the previous value, so
			// a layout pass reporting height 0 leaves an earlier 600 in place.
			_intrinsicImageDimensions.Item1 = _firstImageView.Height > 0 ? _firstImageView.Height : _intrinsicImageDimensions.Item1;
			_intrinsicImageDimensions.Item2 = _firstImageView.Width > 0 ? _firstImageView.Width : _intrinsicImageDimensions.Item2;
		}

		public void CleanUp()
		{
			if (markupButton != null)
				markupButton.Click -= _lastMarkupButtonClick;

			if (toggleButton != null)
				toggleButton.Click -= _lastToggleButtonClick;

			if (deleteButton != null)
				deleteButton.Click -= _lastDeleteImageButtonClick;

			if (rotateButton != null)
				rotateButton.Click -= _lastRotateImageButtonClick;

			if (_firstImageView != null)
			{
				_firstImageView.LayoutChange -= ResizeHandler;
			}
		}

		/// <summary>
		/// Invisible keeps the buttons' layout space, unlike Gone. The pager height is also set to
		/// 0.
		/// </summary>
		public void HideButtons()
		{
			if (markupButton != null)
				markupButton.Visibility = ViewStates.Invisible;

			if (toggleButton != null)
				toggleButton.Visibility = ViewStates.Invisible;

			if (deleteButton != null)
				deleteButton.Visibility = ViewStates.Invisible;

			if (rotateButton != null)
				rotateButton.Visibility = ViewStates.Invisible;

			SetPageDimensions((0, 0));
		}

		public void ShowButtons()
		{
			if (markupButton != null)
				markupButton.Visibility = ViewStates.Visible;

			if (toggleButton != null)
				toggleButton.Visibility = ViewStates.Visible;

			if (deleteButton != null)
				deleteButton.Visibility = ViewStates.Visible;

			if (rotateButton != null)
				rotateButton.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Returns the first page's current measured (height, width), or (0, 0) before any first
		/// page is set.
		/// </summary>
		public (int, int) GetIntrinsicImageDimensions()
		{
			return (_firstImageView != null ? _firstImageView.Height : 0, _firstImageView != null ? _firstImageView.Width : 0);
		}

		/// <summary>
		/// Stores dimensions that InstantiateItem applies as the pager height once both values are
		/// positive.
		/// </summary>
		public void SetIntrinsicImageDimensions((int, int) dimensions)
		{
			_intrinsicImageDimensions = dimensions;
		}

		/// <summary>
		/// Only Item1 (the height) is used. This does nothing until InstantiateItem has found a
		/// pager.
		/// </summary>
		public void SetPageDimensions((int, int) dimensions)
		{
			if (_pager != null)
			{
				var layoutParams = _pager.LayoutParameters;
				layoutParams.Height = dimensions.Item1;
				_pager.LayoutParameters = layoutParams;
			}
		}
	}
}
