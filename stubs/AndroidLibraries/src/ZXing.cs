// Stand-in for ZXing.Net.Mobile's scanner: the camera sees the code text the host puts in front of it (MobileBarcodeScanner.CodeInView).
using System.Threading.Tasks;

namespace ZXing
{
    public enum BarcodeFormat
    {
        QR_CODE = 2048
    }

    public class Result
    {
        public Result(string text, BarcodeFormat format) { Text = text; BarcodeFormat = format; }
        public string Text { get; }
        public BarcodeFormat BarcodeFormat { get; }
    }
}

namespace ZXing.Common
{
    public class DecodingOptions
    {
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>Stand-in: the QR code text in front of the camera, or null when it sees none (the scan is then cancelled).</summary>
        public static string CodeInView { get; set; }

        public string TopText { get; set; }
        public string BottomText { get; set; }

        /// <summary>Reads the code in view; null when there is none, as when the user backs out of the scanner.</summary>
        public Task<Result> Scan()
        {
            var text = CodeInView;
            return Task.FromResult(text == null ? null : new Result(text, BarcodeFormat.QR_CODE));
        }
    }
}
