/*
 * Internal contract for any object that holds a project view model, which callers can both read
 * and replace.
 */
using Android.Graphics;
using zallaLia.Mobile.Core;
using zallaLia.Mobile.Android.Services;
using Java.Lang;
using zallaLia.Mobile.Core.ViewModels;
using Android.Opengl;
using zallaLia.Mobile.Android.Services.OpenGLRendering;

namespace zallaLia.Mobile.Android.Views.Project
{
    using zallaLia.Mobile.Core.ViewModels;
    internal interface IProjectContext
    {
        ProjectViewModel ProjectViewModel { get; set; }
    }
}
