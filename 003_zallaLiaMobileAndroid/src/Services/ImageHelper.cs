using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Content;
using Android.Util;
using System;
using System.Collections.Generic;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Core.Utilities;
using Java.IO;
using Java.Nio.Channels;
using Matrix = Android.Graphics.Matrix;
using Rect = Android.Graphics.Rect;
using System.Linq;
using Activity = Android.App.Activity;
using Uri = Android.Net.Uri;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using IOException = Java.IO.IOException;
using FileNotFoundException = Java.IO.FileNotFoundException;

namespace zallaLia.Mobile.Android.Services
{
	public static class ImageHelper
    {
		/// <summary>
		/// Bitmaps passed with a context are recorded per context so RecycleImages can free them
		/// later. Each entry keeps its context referenced until it is removed.
		/// </summary>
		private static readonly Dictionary<Context, List<Bitmap>> CurrentBitmaps = new Dictionary<Context, List<Bitmap>>();

		public static DisplayMetrics DisplayMetrics = new DisplayMetrics();

		/// <summary>
		/// Does nothing if the context was never registered.
		/// </summary>
		public static void RemoveBitmapFromCleanupList(Bitmap bitmap, Context context)
		{
			if (CurrentBitmaps.ContainsKey(context))
			{
				CurrentBitmaps[context].Remove(bitmap);
			}
		}

		/// <summary>
		/// Computes a target whose longest side is maxSize. For example, 4000x3000 with maxSize
		/// 1000 gives ratio 4 and a target of 1000x750. Because force is false, the target only
		/// picks the sample size, so the saved JPEG is under twice the target on each side.
		/// </summary>
		public static void ResizeAndSaveImage(ThumbnailSize size, string originalKey, string newKey) {
			var fileStore = Mvx.Resolve<IMvxFileStore>();

			var maxSize = MobileConstants.Thumbnails.GetLongestAllowedSideForSize(size);
			
			byte[] originalData;
			if (!fileStore.TryReadBinaryFile(originalKey, out originalData) || originalData == null)
				return;

			var options = new BitmapFactory.Options();
			options.InJustDecodeBounds = true;
			// This only fills OutWidth and OutHeight from the bytes. The pixels are decoded from
			// the native path below.
			BitmapFactory.DecodeByteArray(originalData, 0, originalData.Length, options);

			var maxInage = options.OutWidth > options.OutHeight ? options.OutWidth : options.OutHeight;

			var ratio = (float)maxInage / (float) maxSize;

			var newHeight = options.OutHeight / ratio;
			var newWidth = options.OutWidth / ratio;
			
			var path = fileStore.NativePath(originalKey);
			// Width is truncated and height is rounded, so 749.6 becomes 749 for width but 750 for
			// height.
			var resizedBitMap = DecodeScaledBitmap(path, (int) newWidth, Convert.ToInt32(newHeight));
			var stream = new MemoryStream();
			
			resizedBitMap.Compress(Bitmap.CompressFormat.Jpeg, MobileConstants.Images.JpgQuality, stream);
			var data = stream.ToArray();

			fileStore.WriteFile(newKey, data);
		}

		    public static Bitmap DecodeScaledBitmap(Stream stream, int reqWidth, int reqHeight, Context activity
				= null, bool force = false, Bitmap.Config bitmapConfig = null)
		    {
		        //This Options is used because the task being done at this point is setting the Out* fields. 
		        //With the InJustDecodeBounds is NOT sampled in any way so we can find out the original width & height. 
		        //Afterwards we calculate the new width & height that we need based on what we want.
		        
				var bitmapOptions = GetBitmapOptions(bitmapConfig);

		        //out options is defined here
		        BitmapFactory.DecodeStream(stream, null, bitmapOptions);

		        //out options is passed as a parameter here. 
		        bitmapOptions.InSampleSize = CalculateInSampleSize(bitmapOptions, reqWidth, reqHeight);
		        // Without this reset the second decode would again return bounds only and no
		        // bitmap.
		        bitmapOptions.InJustDecodeBounds = false;

		        // The pixel decode rereads the stream. A stream that cannot seek is read from
		        // wherever the bounds pass left it.
		        if (stream != null && stream.CanSeek)
		            stream.Position = 0;

		        //creates the bitmap
		        var bm = BitmapFactory.DecodeStream(stream, null, bitmapOptions);

		        //assigns some parameters
		        bm = SetAdditionalParams(reqWidth, reqHeight, activity, force, bm);

		        return bm;
		    }

		    public static Bitmap DecodeScaledBitmap(string filePath, int reqWidth, int reqHeight, Context activity = null,
					    bool force = false, Bitmap.Config bitmapConfig = null)
		    {
		        //This Options is used because the task being done at this point is setting the Out* fields. 
		        //With the InJustDecodeBounds is NOT sampled in any way so we can find out the original width & height. 
		        //Afterwards we calculate the new width & height that we need based on what we want.
				var bitmapOptions = GetBitmapOptions(bitmapConfig);
		        // With InJustDecodeBounds set, this reads only the dimensions into the Out*
		        // fields.
		        BitmapFactory.DecodeFile(filePath, bitmapOptions);

		        //out options is passed as a parameter here. 
		        bitmapOptions.InSampleSize = CalculateInSampleSize(bitmapOptions, reqWidth, reqHeight);
		        bitmapOptions.InJustDecodeBounds = false;
		        // This overrides bitmapConfig, so in this overload the config only affects the
		        // bounds pass.
		        bitmapOptions.InPreferredConfig = Bitmap.Config.Rgb565; //decreases image quality a little but save a little memory
		        bitmapOptions.InDither = true;
		        //creates the bitmap
		        var bm = BitmapFactory.DecodeFile(filePath, bitmapOptions);

		        //assigns some parameters
		        bm = SetAdditionalParams(reqWidth, reqHeight, activity, force, bm);

		        return bm;
		    }

		    /// <summary>
		    /// When force is true, the bitmap is stretched to exactly reqWidth x reqHeight without
		    /// keeping the aspect ratio. A non-null context registers the result for RecycleImages.
		    /// </summary>
		    private static Bitmap SetAdditionalParams(int reqWidth, int reqHeight, Context activity, bool force, Bitmap bm)
		    {
		        if (force)
		            bm = ResizedBitmap(bm, reqHeight, reqWidth);

		        if (activity != null)
		        {
		            //bitmap will not be recycled unless we add it to a list with was linked with the activity and then I clean up them
		            if (CurrentBitmaps.ContainsKey(activity))
		            {
		                // The same bitmap may be added twice. RecycleImages skips entries that are
		                // already recycled.
		                CurrentBitmaps[activity].Add(bm);
		            }
		            else
		            {
		                CurrentBitmaps.Add(activity, new List<Bitmap> { bm });
		            }
		        }
		        return bm;
		    }

		    private static BitmapFactory.Options GetBitmapOptions(Bitmap.Config bitmapConfig)
		    {
				// When no config is passed, Argb4444 is used.
				bitmapConfig = bitmapConfig ?? Bitmap.Config.Argb4444; // http://developer.android.com/reference/android/graphics/Bitmap.Config.html#ARGB_4444
		        return new BitmapFactory.Options { InJustDecodeBounds = true, InPreferredConfig = bitmapConfig };
		    }

		    /// <summary>
		    /// Each axis is scaled on its own. Note that the arguments come in height-then-width
		    /// order.
		    /// </summary>
		    private static Bitmap ResizedBitmap(Bitmap bm, int newHeight, int newWidth)
		    {
		        int width = bm.Width;
		        int height = bm.Height;
		        var scaleWidth = ((float)newWidth) / width;
		        var scaleHeight = ((float)newHeight) / height;

		        // CREATE A MATRIX FOR THE MANIPULATION
		        var matrix = new Matrix();
		        // RESIZE THE BIT MAP
		        matrix.PostScale(scaleWidth, scaleHeight);
		        // "RECREATE" THE NEW BITMAP
		        return Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
		    }

		    /// <summary>
		    /// The largest power of two that keeps both sides at or above the request. For example,
		    /// 4000x3000 requested at 1000x750 gives 4, which decodes to 1000x750.
		    /// </summary>
		    private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		    {
		        // Raw height and width of image
		        var height = options.OutHeight;
		        var width = options.OutWidth;
		        var inSampleSize = 1;

		        if (height > reqHeight || width > reqWidth)
		        {
		            while (height / 2 / inSampleSize >= reqHeight && width / 2 / inSampleSize >= reqWidth)
		                inSampleSize *= 2;
		        }

		        return inSampleSize;
		    }

		    /// <summary>
		    /// Frees every bitmap registered for this activity and drops its entry, so call it only
		    /// once those bitmaps are no longer shown.
		    /// </summary>
		    public static void RecycleImages(Activity activity)
		    {
		        if (activity == null) return;

		        if (CurrentBitmaps.ContainsKey(activity))
		        {
		            for (var i = 0; i < CurrentBitmaps[activity].Count; i++)
		            {
		                var bitmap = CurrentBitmaps[activity][i];
		                if (bitmap != null && !bitmap.IsRecycled)
		                {
		                    bitmap.CleanUpMemory(activity);
		                }
		            }
		            CurrentBitmaps.Remove(activity);
		            System.GC.Collect();
		        }
		    }

		    /// <summary>
		    /// Copies the pixels through a memory-mapped file on external storage into a new
		    /// bitmap. On FileNotFoundException or IOException the input bitmap is returned.
		    /// </summary>
		    public static Bitmap ConvertToMutable(Bitmap imgIn, int? w, int? h)
		    {
		        try
		        {
		            //this is the file going to use temporally to save the bytes. 
		            var file = new File(Environment.ExternalStorageDirectory + File.Separator + "temp.tmp");

		            // Open an RandomAccessFile
		            // Make sure you have added uses-permission android:name="android.permission.WRITE_EXTERNAL_STORAGE"
		            // into AndroidManifest.xml file
		            var randomAccessFile = new RandomAccessFile(file, "rw");

		            // A null w or h keeps the input's size.
		            int width = w.HasValue ? w.Value : imgIn.Width;
		            int height = h.HasValue ? h.Value : imgIn.Height;

		            //this will get a bitmap copy of the image
		            Bitmap.Config type = imgIn.GetConfig();

		            // get the channel of the stream so you can get a mapping to it (FileChannel)
		            FileChannel channel = randomAccessFile.Channel;


		            // this will allow us to read and write to the file
		            var map = channel.Map(FileChannel.MapMode.ReadWrite, 0, imgIn.RowBytes * imgIn.Height);

		            // we now have the byte-buffer ready, with the pixel data written to it.

		            // copy bitmap pixels to buffer                               
		            imgIn.CopyPixelsToBuffer(map);

		            //creates new Bitmap
		            imgIn = Bitmap.CreateBitmap(width, height, type);

		            //riset the buffer (without this following function call Bitmap.compress() will not work properly)
		            //this forces the MappedByteBuffer to reposition back to position 0
		            map.Position(0);

		            //copy the pixels back from buffer to bitmap
		            imgIn.CopyPixelsFromBuffer(map);

		            // make the variables available for garbage collection
		            channel.Close();
		            randomAccessFile.Close();

		            // delete the temporary file
		            file.Delete();
		        }

		        catch (FileNotFoundException e)
		        {
		            e.PrintStackTrace();
		        }
		        catch (IOException e)
		        {
		            e.PrintStackTrace();
		        }

		        return imgIn;
		    }

		    public static Bitmap Combine(this Bitmap bmp1, Bitmap bmp2)
		    {
		        // The result has bmp1's size and config. bmp2 is drawn at the top-left corner and
		        // clipped to those bounds.
		        var bmOverlay = Bitmap.CreateBitmap(bmp1.Width, bmp1.Height, bmp1.GetConfig());
		        var canvas = new Canvas(bmOverlay);
		        canvas.DrawBitmap(bmp1, new Matrix(), null);
		        canvas.DrawBitmap(bmp2, 0, 0, null);

		        return bmOverlay;
		    }

		    /// <summary>
		    /// Doubles the sample size while both halved sides stay at or above requiredSize. For
		    /// example, 1600x1200 with size 100 gives 8, which decodes to 200x150. An image that
		    /// cannot be read has zero bounds and gives 1.
		    /// </summary>
		    private static int CalcluateScale(BitmapFactory.Options outOptions, int requiredSize = 100)
		    {
		        var sampleSize = 1;
		        while (outOptions.OutWidth / sampleSize / 2 >= requiredSize && outOptions.OutHeight / sampleSize / 2 >= requiredSize)
		            sampleSize *= 2;
		        return sampleSize;
		    }

		    public static Bitmap DecodeFile(string path, int requiredSize = 100)
		    {
		        var outOptions = new BitmapFactory.Options { InJustDecodeBounds = true };
		        BitmapFactory.DecodeFile(path, outOptions);
		        var sampleSize = CalcluateScale(outOptions, requiredSize);
		        var opts = new BitmapFactory.Options { InSampleSize = sampleSize };
		        return BitmapFactory.DecodeFile(path, opts);
		    }

		    public static Bitmap DecodeFile(Uri uri, Activity activity, int requiredSize = 100)
		    {
		        var outOptions = new BitmapFactory.Options { InJustDecodeBounds = true };
		        // The stream is opened twice because the bounds pass consumes the first one.
		        BitmapFactory.DecodeStream(activity.ContentResolver.OpenInputStream(uri), null, outOptions);
		        var sampleSize = CalcluateScale(outOptions, requiredSize);
		        var opts = new BitmapFactory.Options { InSampleSize = sampleSize };
		        return BitmapFactory.DecodeStream(activity.ContentResolver.OpenInputStream(uri), null, opts);
		    }

		    public static void SaveImage(string path, Bitmap bitmap)
		    {
		        var fstore = Mvx.Resolve<IMvxFileStore>();
		        var nativePath = fstore.NativePath(path);

			    var data = bitmap.ToByteArray();

				fstore.WriteFile(nativePath, data);
		    }
		}
}
