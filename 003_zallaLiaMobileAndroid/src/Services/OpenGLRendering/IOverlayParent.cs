/*
 * Contract for a parent holding fixed-relative overlay drawables, which can add one with an
 * optional width and height.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IOverlayParent
    {
        ICollection<IFixedRelative> OverlayDrawables { get; set; }

        void AddToOverlay(IFixedRelative drawable, float? width = default(float?), float? height = default(float?));
    }
}
