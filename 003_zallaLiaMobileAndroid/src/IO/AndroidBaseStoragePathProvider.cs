/*
 * Supplies Android storage roots: the app's private personal folder, the external storage root,
 * and a sideload folder directly beneath that external root.
 */
using System;
using System.IO;

using zallaLia.Mobile.Core.IO;

namespace zallaLia.Mobile.Android.IO
{
    class AndroidBaseStoragePathProvider : IBaseStoragePathProvider
    {
        public string GetBaseStoragePath() => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public string GetCommonStoragePath() => global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;

        public string GetSideLoadStoragePath() => Path.Combine(GetCommonStoragePath(), "zallalia-sideload");
    }
}
