using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using System.IO;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;
using Environment = Android.OS.Environment;
using Orientation = Android.Media.Orientation;
using Activity = Android.App.Activity;
using PictureIntentID = zallaLia.Mobile.Android.Services.MediaAction;

namespace zallaLia.Mobile.Android.Services
{
	/// <summary>
	/// Turns camera, gallery and document picker results into files in app storage and reports each
	/// new file to the viewmodel as an attachment on the current record.
	/// </summary>
	public class MediaHandler
	{
		/// <summary>
		/// A reference to the <see cref="Activity"/> that will use this <see cref="MediaHandler"/> to
		/// handle medias.
		/// </summary>
		private readonly Activity _activity;

		/// <summary>
		/// A reference to the <see cref="ISaveAttachments"/> viewmodels for attaching medias.
		/// </summary>
		private readonly ISaveAttachments _viewModel;

		/// <summary>
		/// Quality of a picture saved as a jpg.
		/// </summary>
		public const int JpgQuality = 85;

		/// <summary>
		/// Constant for the smallest size in pixels a given picture must have.
		/// </summary>
		private const int MinimumRequiredSizeInPixels = 800;

		/// <summary>
		/// A temp file for saving created pictures.
		/// </summary>
		public Java.IO.File _tempFile;

		/// <summary>
		/// The directory holding the temp file.
		/// </summary>
		public Java.IO.File _tempDir;

		/// <summary>
		/// Constructor to intialize the <see cref="Activity"/> and <see cref="ISaveAttachments"/>
		/// </summary>
		/// <param name="activity"></param>
		/// <param name="viewModel"></param>
		public MediaHandler(Activity activity, ISaveAttachments viewModel )
		{
			_activity = activity;
			_viewModel = viewModel;
		}

		/// <summary>
		/// Handles the results of taking or selecting pictures, videos and documents for the list record detail <see cref="Activity"/>
		/// </summary>
		/// <param name="requestCode">Code identifying the request</param>
		/// <param name="resultCode">Code returned from the activity</param>
		/// <param name="data">Intent that wraps any information passed from the activity</param>
		public void OnActivity(int requestCode, Result resultCode, Intent data)
		{
			switch ((PictureIntentID)requestCode )
			{
				case PictureIntentID.TakePhoto:
					// The camera wrote straight into _tempFile, so this branch depends on
					// TakeAPicture having set it earlier on this same handler.
					if (resultCode == Result.Ok )
					{
						//Rotate picture Saved to filesystem
						var inputImage = RotateAndroidPicture(_tempFile.Path);
						//Save decoded picture
						var decodedPictureName = DecodePicture(inputImage);
						if (decodedPictureName != null)
						{
							//Save new Attachments
							if (_viewModel is FormViewModel formVM) SaveNewAttachment(decodedPictureName, formVM.RecordId, "");
							else
							{
								// Any viewmodel that is not a FormViewModel is assumed to be a
								// DetailedRecordViewModel; another ISaveAttachments type would
								// throw InvalidCastException here.
								var vm = (DetailedRecordViewModel) _viewModel;
								SaveNewAttachment(decodedPictureName, vm.GetRecord().RecordID, "");
							}

							Toast.MakeText(_activity, "Picture Saved!", ToastLength.Short).Show();
						}
					}

					break;
				case PictureIntentID.SelectPhoto:
					if (resultCode == Result.Ok )
					{
						var uri = data.Data;
						// The gallery reports rotation through the "orientation" column instead of
						// EXIF, and the image is only rotated when exactly one row comes back.
						var cursor = _activity.ContentResolver.Query(uri!, new[] {"orientation"}, null, null, null);
						// The bitmap is decoded before the orientation is read, so the rotation is
						// applied to the already shrunken image.
						var image = ImageHelper.DecodeFile(uri!, _activity, MinimumRequiredSizeInPixels);

						if (cursor != null && cursor.Count == 1)
						{
							cursor.MoveToFirst();
							var orientation = cursor.GetInt(0);
							image = RotateBitmap(orientation switch
							{
								90 => Orientation.Rotate90,
								180 => Orientation.Rotate180,
								270 => Orientation.Rotate270,
								_ => Orientation.Normal
							}, image);
						}

						var decodedPictureName = DecodePicture(image);
						if (decodedPictureName != null)
						{
							if (_viewModel is FormViewModel formVM) SaveNewAttachment(decodedPictureName, formVM.RecordId, "");
							else
							{
								var vm = (DetailedRecordViewModel) _viewModel;
								SaveNewAttachment(decodedPictureName, vm.GetRecord().RecordID, "");
							}

							Toast.MakeText(_activity, "Picture Saved!", ToastLength.Short).Show();
						}
					}
					break;

				case PictureIntentID.TakeVideo:
					if (resultCode == Result.Ok )
					{
						var recordedVideo = SaveVideoFromPath(_tempFile.Path);
						if (recordedVideo != null)
						{
							//Save new attachment
							if (_viewModel is FormViewModel formVM) SaveNewAttachment(recordedVideo, formVM.RecordId, "");
							else
							{
								var vm = (DetailedRecordViewModel) _viewModel;
								SaveNewAttachment(recordedVideo, vm.GetRecord().RecordID, "");
							}

							Toast.MakeText(_activity, "Video Saved!", ToastLength.Short).Show();
						}
					}
					break;

				case PictureIntentID.SelectVideo:
					if (resultCode == Result.Ok )
					{
						var selectedUri = data.Data;
						var recordedVideo = SaveVideoFromUri(selectedUri);
						if (recordedVideo != null)
						{
							//Save new attachment
							if (_viewModel is FormViewModel formVM) SaveNewAttachment(recordedVideo, formVM.RecordId, "");
							else
							{
								var vm = (DetailedRecordViewModel) _viewModel;
								SaveNewAttachment(recordedVideo, vm.GetRecord().RecordID, "");
							}

							Toast.MakeText(_activity, "Video Saved!", ToastLength.Short).Show();
						}
					}
					break;

				case PictureIntentID.SelectDocument:
					if (resultCode == Result.Ok )
					{
						var selectedUri = data.Data;
						//NOTE: recordedDocument is actually a Tuple (storageKey, name)
						var recordedDocument = SaveDocumentFromUri(selectedUri);
						// A null tuple (unsupported or unnamed file) leaves storageKey null, so
						// nothing is saved and no toast is shown.
						var storageKey = recordedDocument?.Item1;
						var name = recordedDocument?.Item2;
						if (storageKey != null)
						{
							//Save new attachment
							if (_viewModel is FormViewModel formVM) SaveNewAttachment(storageKey, formVM.RecordId, name);
							else
							{
								var vm = (DetailedRecordViewModel) _viewModel;
								SaveNewAttachment(storageKey, vm.GetRecord().RecordID, name);
							}

							Toast.MakeText(_activity, "Document Saved!", ToastLength.Short).Show();
						}
					}
					break;
			}

			//Remove temp pictures/videos
			var storageDir = GetOrCreateMediaDirectory(MediaAction.None);
			// ListFiles returns null when the directory could not be created or read, and nothing
			// is then deleted.
			foreach (var pic in storageDir?.ListFiles() ?? Array.Empty<Java.IO.File>())
				pic.Delete();
		}

		/// <summary>
		/// Handles taking a new picture with the device's camera and saving locally.
		/// </summary>
		/// <param name="item">Stores the result of the menu item.</param>
		/// <returns>A boolean indicating whether or not the picture was taken</returns>
		public bool TakeAPicture(IMenuItem item)
		{
			_tempDir = GetOrCreateMediaDirectory(MediaAction.None);
			// A GUID file name keeps one capture from overwriting another in the shared temp
			// directory.
			var fileName = string.Format("{0}.jpg", Guid.NewGuid());
			_tempFile = new Java.IO.File(_tempDir, fileName);
			var contentUri =
				FileProvider.GetUriForFile(_activity.ApplicationContext,
					_activity.ApplicationContext.PackageName + ".fileprovider", _tempFile!);
			var pictureIntent = new Intent(MediaStore.ActionImageCapture);
			// The write grant is what allows the camera app to save into the file behind
			// contentUri.
			pictureIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantPersistableUriPermission | ActivityFlags.GrantPrefixUriPermission);
			pictureIntent.PutExtra(MediaStore.ExtraOutput, contentUri);
			_activity.StartActivityForResult(pictureIntent, (int)PictureIntentID.TakePhoto);
			return true;
		}

		/// <summary>
		/// Handles recording a new video and saving it locally. If recording is cancelled, does
		/// not save anything.
		/// </summary>
		/// <param name="item">Stores the result of the menu item.</param>
		/// <returns>A boolean indicating whether or not the video was taken</returns>
		public bool TakeAVideo(IMenuItem item)
		{
			_tempDir = GetOrCreateMediaDirectory(MediaAction.None);
			var fileName = string.Format("{0}.mp4", Guid.NewGuid());
			_tempFile = new Java.IO.File(_tempDir, fileName);

			// Workaround to get around FileUriExposedException
			var contentUri =
				FileProvider.GetUriForFile(_activity.ApplicationContext,
					_activity.ApplicationContext.PackageName + ".fileprovider", _tempFile!);
			var pictureIntent = new Intent(MediaStore.ActionVideoCapture);
			pictureIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantPersistableUriPermission | ActivityFlags.GrantPrefixUriPermission);
			pictureIntent.PutExtra(MediaStore.ExtraOutput, contentUri);
			_activity.StartActivityForResult(pictureIntent, (int)PictureIntentID.TakeVideo);
			return true;
		}

		/// <summary>
		/// Opens the device's Android Photos application to load a video from the photo library.
		/// </summary>
		/// <param name="item">Stores the result of the menu item.</param>
		/// <returns>A boolean indicating whether or not the video was added</returns>
		public bool AddAVideo(IMenuItem item)
		{
			var mediaIntent = new Intent(Intent.ActionPick);
			mediaIntent.SetType("video/*");
			_activity.StartActivityForResult(mediaIntent, (int)PictureIntentID.SelectVideo);
			return true;
		}

		/// <summary>
		/// Opens the device's Android Photos application to load a picture from the photo library.
		/// </summary>
		/// <param name="item">Stores the result of the menu item.</param>
		/// <returns>A boolean indicating whether or not the picture was selected</returns>
		public bool AddAPicture(IMenuItem item)
		{
			// Select Picture from library
			var mediaIntent = new Intent(Intent.ActionPick);
			mediaIntent.SetType("image/*");
			_activity.StartActivityForResult(mediaIntent, (int)PictureIntentID.SelectPhoto);

			return true;
		}

		/// <summary>
		/// Creates an external directory if one did not previously exist
		/// </summary>
		/// <param name="mediaAction">The kind of <see cref="MediaAction"/> taken that requires
		/// saving a file to an external directory</param>
		/// <returns>The storage directory for a given file type, or null if it could not be created</returns>
		private Java.IO.File GetOrCreateMediaDirectory(MediaAction mediaAction)
		{
			// MediaAction.None falls into the default case, so temp captures go to the public
			// Downloads folder and not to the app-specific external directories.
			Java.IO.File mediaStorageDir = null;

		    // Directory type depends upon MediaAction for separate storage of files
		    switch (mediaAction)
		    {
		        case MediaAction.TakePhoto:
		        case MediaAction.SelectPhoto:
		            mediaStorageDir = new Java.IO.File(
		                Application.Context.GetExternalFilesDir(Environment.DirectoryPictures)
		                    .Path, "zallaLia");
                    break;

                case MediaAction.TakeVideo:
		        case MediaAction.SelectVideo:
		            mediaStorageDir = new Java.IO.File(
		                Application.Context.GetExternalFilesDir(Environment.DirectoryDcim)
		                    .Path, "zallaLia");
		            break;

                case MediaAction.SelectDocument:
                    mediaStorageDir = new Java.IO.File(
                        Application.Context.GetExternalFilesDir(Environment.DirectoryDocuments)
                            .Path, "zallaLia");
                    break;

                default:
                    mediaStorageDir = new Java.IO.File(
                        Environment.GetExternalStoragePublicDirectory(
                                Environment.DirectoryDownloads)
                            .Path, "zallaLia");
                    break;
            }

            // Attempt to create the storage directory if it does not exist
		    if (!mediaStorageDir.Exists() && !mediaStorageDir.Mkdirs())
		        return null;

		    return mediaStorageDir;
		}

		/// <summary>
		/// Rotates the bitmap to set the appropriate orientation to prevent unwanted rotations.
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>A rotated bitmap</returns>
		private Bitmap RotateAndroidPicture(string filePath)
		{
			//Crunch image
			var resizedBitmap = ImageHelper.DecodeFile(filePath, MinimumRequiredSizeInPixels);

			//Create a new image with the desired rotation
			var exif = new ExifInterface(filePath);
			// A missing EXIF orientation tag reads as 0 (Undefined), which leaves the picture
			// unrotated.
			var orientation = (Orientation) exif.GetAttributeInt(ExifInterface.TagOrientation, 0);
			resizedBitmap = RotateBitmap(orientation, resizedBitmap);

			//Return rotated bitmap
			return resizedBitmap;
		}

		/// <summary>
		/// Handles rotation of a bitmap. Rotates by 90, 180 or 270 degrees for the matching
		/// <see cref="Orientation"/>, leaves undefined, normal, vertically flipped, transposed and
		/// transversed orientations as they are, and rotates by 90 degrees for any other value.
		/// </summary>
		/// <param name="orientation">The type of rotation to perform on the <see cref="Bitmap"/></param>
		/// <param name="resizedBitmap">The <see cref="Bitmap"/> being rotated</param>
		/// <returns></returns>
		private Bitmap RotateBitmap(Orientation orientation, Bitmap resizedBitmap)
		{
			var matrix = new Matrix();
			// Mirrored orientations are not corrected. Any orientation value not listed below is
			// rotated by 90 degrees.
			switch (orientation)
			{
				case Orientation.Rotate180:
					matrix.PreRotate(180);
					// CreateBitmap returns a new bitmap, and the source bitmap is not recycled
					// here.
					resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width,
						resizedBitmap.Height, matrix, false);
					matrix.Dispose();
					break;

				case Orientation.Rotate90:
					matrix.PreRotate(90);
					resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width,
						resizedBitmap.Height, matrix, false);
					matrix.Dispose();
					break;

				case Orientation.Rotate270:
					matrix.PreRotate(270);
					resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width,
						resizedBitmap.Height, matrix, false);
					matrix.Dispose();
					break;

				case Orientation.Undefined: //Undefined value in ExifInterface
				case Orientation.FlipVertical:
				case Orientation.Normal:
				case Orientation.Transpose:
				case Orientation.Transverse:
					break;

				default:
					matrix.PreRotate(90);
					resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width,
						resizedBitmap.Height, matrix, false);
					matrix.Dispose();
					break;
			}

			return resizedBitmap;
		}

		/// <summary>
		/// Creates a local file with a <see cref="Bitmap"/> created from the image source in the
		/// application directory. Returns the name of the created file.
		/// </summary>
		/// <param name="inputImage"><see cref="Bitmap"/> to decompress</param>
		/// <returns>The local file name of the image</returns>
		private string DecodePicture(Bitmap inputImage)
		{
			// The outer string.Format has no placeholders to fill, so the name is simply
			// "<guid>.jpg".
			var fileName = string.Format(string.Format("{0}.jpg",Guid.NewGuid()));

			//Save to Application directory
			using (var os = _activity.OpenFileOutput(fileName, FileCreationMode.Private))
            {
                byte[] buffer;

                using (var bitmapStream = new MemoryStream())
                {
                    // The bitmap is compressed into memory first, so it can be recycled before the
                    // file write begins.
                    inputImage.Compress(Bitmap.CompressFormat.Jpeg, JpgQuality, bitmapStream);
                    buffer = bitmapStream.ToArray();
                }

                // After Recycle the bitmap passed in can no longer be used by the caller.
                inputImage.Recycle();

                os.Write(buffer, 0, buffer.Length);
            }

			//Return local file saved to application directory
			return fileName;
		}

		/// <summary>
		/// Copies a recorded video file to the application storage.
		/// </summary>
		/// <param name="filePath">The path of the file</param>
		/// <returns>Local file name of the video</returns>
		private string SaveVideoFromPath(string filePath)
		{
			var fileName = string.Format(string.Format("{0}.mp4",Guid.NewGuid()));

			// The input stream is only closed on the success path. An exception during the copy
			// leaves it open.
			var input = new Java.IO.FileInputStream(filePath);

			//Save to Application directory
			using (var os = _activity.OpenFileOutput(fileName, FileCreationMode.Private))
			    FileInputStreamToStream(input, os);

			input.Close();
			
			return fileName;
		}

		/// <summary>
		/// Copies a file from the androidOS gallery to the application storage for use.
		/// </summary>
		/// <param name="videoUri">The uri of the file in the phone gallery</param>
		/// <returns>Local file name of the video</returns>
		private string SaveVideoFromUri(global::Android.Net.Uri videoUri)
		{
			var input = _activity.ContentResolver.OpenInputStream(videoUri);

			var fileName = string.Format(string.Format("{0}.mp4", Guid.NewGuid()));

			//Save to Application directory
			using (var os = _activity.OpenFileOutput(fileName, FileCreationMode.Private))
			    input.CopyTo(os);

			input.Close();

			return fileName;
		}

		/// <summary>
		/// Copies a picked document into app storage under "&lt;guid&gt;&lt;extension&gt;". Returns
		/// (storage file name, original display name), or null when the name is missing, is not a
		/// recognised document, or has no extension.
		/// </summary>
		public Tuple<string, string> SaveDocumentFromUri(global::Android.Net.Uri documentUri)
		{
			string extension;

			//Request format e.g. "Test.docx"
			string requestName = TryGetFileNameFromUri(documentUri);

			// requestName is null for non-content URIs or when the provider has no display name,
			// so IsDocument is relied on to reject it.
			if (FileUtilities.IsDocument(requestName))
			{
				//Extract extension e.g. ".docx"
				extension = FileUtilities.GetExtension(requestName);
				if (string.IsNullOrEmpty(extension)) return null;
			}
			else
			{
				return null;
			}

			//Write local document
			var input = _activity.ContentResolver.OpenInputStream(documentUri);

			var fileName = string.Format("{0}{1}", Guid.NewGuid(), extension);

			//Save to Application directory
			using (var os = _activity.OpenFileOutput(fileName, FileCreationMode.Private))
			    input.CopyTo(os);

			input.Close();

			// Return new filename and original filename
			return new Tuple<string, string>(fileName, requestName);
		}

		private void SaveNewAttachment(string filename, int recordId, string name)
		{
			_viewModel.SaveAttachments(filename, recordId, name);
		}

		public bool AddDocument(IMenuItem item)
		{
			var intent = new Intent(Intent.ActionOpenDocument);
			intent.SetType("*/*");

			var mimetypes = new[]
			{
				"application/pdf",
				"application/msword",
				"application/vnd.openxmlformats-officedocument.wordprocessingml.document", //.docx
				"application/vnd.ms-excel",
				"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"  //.xlsx
			};

			intent.PutExtra(Intent.ExtraMimeTypes, mimetypes);

			_activity.StartActivityForResult(intent, (int)PictureIntentID.SelectDocument);
			return true;
		}

		private string TryGetFileNameFromUri(global::Android.Net.Uri uri)
		{
			global::Android.Database.ICursor cursor = null;
			string result = null;

			if (uri.ToString().StartsWith("content://"))
			{
				try
				{
					cursor = _activity.ContentResolver.Query(uri, null, null, null, null);
					if (cursor != null && cursor.MoveToFirst())
					{
						// GetColumnIndex returns -1 when "_display_name" is absent.
						result = cursor.GetString(cursor.GetColumnIndex("_display_name"));
					}
				}
				finally
				{
					cursor?.Close();
				}
			}

			return result;
		}

		private void FileInputStreamToStream(Java.IO.FileInputStream inStream, Stream outStream)
        {
            byte[] buffer = new byte[1024];

            int length;
            // Read returns -1 at end of stream, which ends the copy.
            while ((length = inStream.Read(buffer)) > 0) {
                outStream.Write(buffer, 0, length);
            }
        }
	}
}
