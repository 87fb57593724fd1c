/*
 * An immutable pair of pixel sizes; note the constructor takes width before height.
 */
namespace zallaLia.Mobile.Core.Data.Plans
{
    public struct ImageDimensions
    {
        public readonly int Height;
        public readonly int Width;

        public ImageDimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
