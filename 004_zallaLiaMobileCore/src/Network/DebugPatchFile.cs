/*
 * Holds one downloadable file entry from the debug state reply: its identifier, name, upload time,
 * location and size.
 */
using System;

namespace zallaLia.Mobile.Core.Network
{
    public class DebugPatchFile
    {
        public int ID { get; set; }             // 9
        public string Filename { get; set; }    // iPadApp.msi
        public DateTime UploadDate { get; set; }// 9/01/2016 11:11 AM
        public string URL { get; set; }
        public int FileSize { get; set; }       // 609168896
    }
}
