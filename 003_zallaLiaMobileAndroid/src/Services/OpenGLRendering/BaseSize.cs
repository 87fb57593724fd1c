/*
 * Holds the four edges of a rectangle as floats for the rendering code.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class BaseSize
    {
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
    }
}
