/*
 * Overlay item containers: the non-generic form lists every item, and the generic form adds a
 * typed array of them.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IManageOverlayItems
    {
        List<IFixedRelative> GetAll();
    }

    public interface IManageOverlayItems<T1> : IManageOverlayItems where T1 : IFixedRelative
    {
        T1[] All { get; }
    }
}
