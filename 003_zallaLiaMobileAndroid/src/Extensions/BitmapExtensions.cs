using System.IO;
using Android.Content;
using Android.Graphics;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Android.Services;

namespace zallaLia.Mobile.Android.Extensions
{
    /// <summary>
    /// Provides extension methods for the <see cref="Bitmap"/> class
    /// </summary>
    public static class BitmapExtensions
    {
        /// <summary>
        /// Disposes the Bitmap object
        /// </summary>
        /// <param name="bitmap">The bitmap object to be disposed</param>
        /// <param name="context">The context.</param>
        public static void CleanUpMemory(this Bitmap bitmap, Context context)
        {
            // Removed from the helper's tracking list before recycling, so it is not recycled a
            // second time later.
            Services.ImageHelper.RemoveBitmapFromCleanupList(bitmap, context);
            bitmap.Recycle();
            bitmap.Dispose();
            // Only clears the local parameter; the caller's reference is unchanged.
            bitmap = null;
        }


        /// <summary>
        /// Rotates the specified bitmap by the given degrees.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="attachmentRotationDirection">The rotation direction.</param>
        /// <returns>Rotated image as a new Bitmap</returns>
        public static Bitmap Rotate(this Bitmap bitmap, AttachmentRotationDirection attachmentRotationDirection)
        {
            Matrix matrix = new Matrix();
            // Left rotates -90 degrees, any other direction +90; width and height swap in the
            // result.
            matrix.PostRotate(attachmentRotationDirection == AttachmentRotationDirection.Left ? -90.0f : 90.0f);

            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }

        /// <summary>
        /// Converts a bitmap image to a byte stream which can be added to the zallaLia Media table.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns>A byte stream of the bitmapped image.</returns>
        public static byte[] ToByteArray(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                // PNG is lossless, so the quality value 0 has no effect.
                bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                return stream.ToArray();
            }
        }
    }
}
