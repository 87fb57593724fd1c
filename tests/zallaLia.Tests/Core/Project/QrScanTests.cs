// Job 16 (QR scan): how QrScanResult reads a scanned code (the screens are tested in Android/OtherScreenTests).
using System;
using Xunit;
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Tests.Core.Project
{
    public class QrScanTests
    {
        [Fact]
        public void QrCodesAreReadAsAppVersionProjectAndValue()
        {
            var known = QrScanResult.FromString("zallaLia:1:7:12");
            Assert.Equal(("zallaLia", 1, 7, 12, true), (known.AppName, known.Version, known.ProjectId, known.OptionGroupValueSyncId, known.IsKnownVersion));
            var later = QrScanResult.FromString("zallaLia:2:7:12");
            Assert.Equal((7, 12, false), (later.ProjectId, later.OptionGroupValueSyncId, later.IsKnownVersion));

            // Whatever is not such a code is a format error, which the scanner shows as "QR code not recognized".
            Assert.Throws<FormatException>(() => QrScanResult.FromString("zallaLia:1:7"));
            Assert.Throws<FormatException>(() => QrScanResult.FromString("zallaLia:1:seven:12"));
        }
    }
}
