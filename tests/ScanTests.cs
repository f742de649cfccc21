/*
 * Each test draws a barcode with ZXing, writes it as a binary PGM file that the camera reads
 * through CAMERA_FRAME, launches the app, calls a scan method from the page and checks the script
 * and sounds that follow. The environment variable is process-wide, so it holds the last test's
 * frame.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.Widget;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace ZAPATERIA.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// The file name the speaker records when a scan plays its sound.
        /// </summary>
        static readonly string[] bell = { "sound_effect_city_bus_stop_bell.mp3" };

        // Points the camera at the frame, presses the page's button for the method and waits for its answer.
        static MainActivity Scan(string method, BitMatrix frame)
        {
            var path = Path.GetTempFileName();
            using (var file = File.Create(path))
            {
                // Header: P5, width and height, maximum gray 255, then exactly one newline, the
                // single white space the camera skips before the pixels.
                file.Write(Encoding.ASCII.GetBytes($"P5\n{frame.Width} {frame.Height}\n255\n"));
                for (var y = 0; y < frame.Height; y++)
                {
                    for (var x = 0; x < frame.Width; x++)
                    {
                        // A set module becomes black (0), an unset one white (255); a 200 by 200
                        // frame writes 40000 bytes.
                        file.WriteByte(frame[x, y] ? (byte)0 : (byte)255);
                    }
                }
            }
            Environment.SetEnvironmentVariable("CAMERA_FRAME", path);
            var activity = AppTests.Launch();
            activity.localWebView.CallFromPage("Android", method);
            // Returns once the first script arrives, or fails after 10 seconds.
            Assert.True(SpinWait.SpinUntil(() => !activity.localWebView.EvaluatedScripts.IsEmpty, 10000));
            return activity;
        }

        [Fact]
        public void StandardOverlayScanRingsAndEscapesTheText()
        {
            // The text holds a quote, a backslash and a trailing newline; the expected script has
            // the quote escaped, the backslash doubled and no newline.
            var activity = Scan("scanBarcode", new MultiFormatWriter().encode("O'Brien\\7\n", BarcodeFormat.QR_CODE, 200, 200));

            Assert.Equal(new[] { @"loadResult('O\'Brien\\7')" }, activity.localWebView.EvaluatedScripts);
            Assert.Equal(bell, activity.PlayedSounds);
        }

        [Fact]
        public void CustomOverlayScanAndItsFlashButton()
        {
            var activity = Scan("scanBarcodeUbicacion1", new MultiFormatWriter().encode("LOTE-7731", BarcodeFormat.CODE_128, 300, 80));

            Assert.Equal(new[] { "loadResultUbicacion1('LOTE-7731')" }, activity.localWebView.EvaluatedScripts);
            Assert.Equal(bell, activity.PlayedSounds);
            // The scanner whose screen this scan opened.
            var scanner = MobileBarcodeScanner.LastOpened;
            var flash = scanner.CustomOverlay.FindViewById<Button>(Resource.Id.btFlash);
            Assert.Equal("Activar Flash", flash.Text);
            // Each click toggles the torch and swaps the button's text.
            flash.PerformClick();
            Assert.True(scanner.IsTorchOn);
            Assert.Equal("Desactivar Flash", flash.Text);
            flash.PerformClick();
            Assert.False(scanner.IsTorchOn);
            Assert.Equal("Activar Flash", flash.Text);
        }

        [Fact]
        public void FrameWithoutBarcodeGivesAnEmptyResult()
        {
            // An all-false matrix gives an all-white frame with no barcode, so the page gets an
            // empty string.
            var activity = Scan("scanBarcode", new BitMatrix(120, 120));

            Assert.Equal(new[] { "loadResult('')" }, activity.localWebView.EvaluatedScripts);
        }
    }
}
