// Stand-in of ZXing.Net.Mobile (ZXing.Mobile), which the NuGet registry here does not serve: the scanner's members
// that the app calls, with the device's camera; the real ZXing.Net decodes the camera's frame.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Views;
using ZXing.Net.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }

        public int DelayBetweenContinuousScans { get; set; }

        public bool AutoRotate { get; set; }
    }

    public class MobileBarcodeScanner
    {
        // The scanner whose scan screen opened last: the user sees its texts or its overlay there.
        public static MobileBarcodeScanner LastOpened { get; private set; }

        public bool UseCustomOverlay { get; set; }

        public string TopText { get; set; }

        public string BottomText { get; set; }

        public View CustomOverlay { get; set; }

        public bool IsTorchOn { get; private set; }

        // Decodes the camera's frame; null when there is none or no barcode in it, as when the user backs out.
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            LastOpened = this;
            return Task.Run(() =>
            {
                var frame = Camera.Frame();
                var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
                reader.Options.TryHarder = options.TryHarder;
                return frame == null ? null : reader.Decode(frame);
            });
        }

        /// <summary>
        /// Does nothing here; the real scanner asks the camera to focus.
        /// </summary>
        public void AutoFocus()
        {
            // The camera stand-in has nothing to focus.
        }

        /// <summary>
        /// Flips the flag only; the real scanner also switches the camera's flash.
        /// </summary>
        public void ToggleTorch() => IsTorchOn = !IsTorchOn;
    }
}

namespace ZXing.Net.Mobile
{
    // The device's camera: its frame is the binary PGM (P5) image file named by the environment variable CAMERA_FRAME.
    public static class Camera
    {
        public static LuminanceSource Frame()
        {
            var path = Environment.GetEnvironmentVariable("CAMERA_FRAME");
            if (!File.Exists(path))
            {
                return null;
            }
            var data = File.ReadAllBytes(path);
            var position = 0;
            string Next()
            {
                while (char.IsWhiteSpace((char)data[position]) || data[position] == '#')
                {
                    position = data[position] == '#' ? Array.IndexOf(data, (byte)'\n', position) : position + 1;
                }
                var start = position;
                while (!char.IsWhiteSpace((char)data[position]))
                {
                    position++;
                }
                return Encoding.ASCII.GetString(data, start, position - start);
            }
            if (Next() != "P5")
            {
                return null;
            }
            int width = int.Parse(Next()), height = int.Parse(Next());
            Next();
            // One white space, then a byte a pixel: the luminance (Y) plane of a camera preview.
            return new PlanarYUVLuminanceSource(data.AsSpan(position + 1, width * height).ToArray(), width, height, 0, 0, width, height, false);
        }
    }
}
