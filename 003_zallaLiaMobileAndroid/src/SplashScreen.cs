/*
 * Launcher activity that shows the splash layout while the MvvmCross splash base starts the app,
 * and makes startup depend on storage, media and camera permissions. On create it picks the
 * permission set for the device's API level and requests it only if some entry is not yet granted.
 * The result callback ends the task and kills the process if any permission was denied.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using AndroidX.Core.Content;
using AndroidX.Core.App;

using Cirrious.MvvmCross.Droid.Views;
using Manifest = Android.Manifest;

namespace zallaLia.Mobile.Android
{
    [Activity(NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        Label = "zallaLia 2",
        MainLauncher = true,
        Theme = "@style/Theme.Splash")]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen) { }

        protected override void OnCreate(Bundle bundle)
        {
            string[] requiredPermissionsOld = new[] {
                Manifest.Permission.WriteExternalStorage,
                Manifest.Permission.ReadExternalStorage,
                Manifest.Permission.Camera
            };

            string[] requiredPermissionsNew13 = new[]
            {
                Manifest.Permission.ReadMediaImages,
                Manifest.Permission.ReadMediaVideo,
                Manifest.Permission.ReadMediaAudio,
                Manifest.Permission.Camera
            };

            base.OnCreate(bundle);

            // Request required permissions if we don't have them
            var minVersionCode = (int)Build.VERSION.SdkInt;

            // API level 33 (Android 13) replaced the external storage read and write permissions
            // with per-media-type read permissions. A device on level 30, for example, gets the
            // old set and a device on 34 gets the new one.
            var requiredPermissions = minVersionCode >= 33 ? requiredPermissionsNew13 : requiredPermissionsOld;


            if (requiredPermissions.Any(x => ContextCompat.CheckSelfPermission(this, x) != Permission.Granted))
            {                
                // The result callback does not check request code 1 and reacts to a denial in any
                // result.
                ActivityCompat.RequestPermissions(this, requiredPermissions, 1);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // If we don't have required permissions, the app cannot function, so exit.
            if (grantResults.Any(x => x == Permission.Denied))
            {
                // Close this activity
                FinishAndRemoveTask();

                Process.KillProcess(Process.MyPid());
            }       
        }
    }
}
