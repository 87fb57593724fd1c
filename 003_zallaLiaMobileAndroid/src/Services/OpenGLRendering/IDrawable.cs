/*
 * Contract for a drawable OpenGL element with a visibility flag, four edge coordinates and a
 * read-only height and width, drawn at standard scale unless told otherwise.
 */
using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IDrawable
    {
        void Draw(bool standardScale = true);

        bool Visible { get; set; }


        float Left { get; set; }

        float Right { get; set; }

        float Bottom { get; set; }

        float Top { get; set; }

        float Height { get; }

        float Width { get; }

        void SetVisible(float scaleRatio);
    }
}
