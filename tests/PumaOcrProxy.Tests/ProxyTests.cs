/*
 * Each test builds a ProxyHost, which runs the proxy in an AppDomain of its own and waits until
 * the service is open. The test then calls the service through a fresh channel per call and checks
 * the results. Disposing the host releases its mutex and joins the proxy thread.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace PumaOcrProxy.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// Returns the PNG bytes rewound to position 0. Without the rewind, the proxy would read
        /// from the end of the stream and get no image.
        /// </summary>
        private static Stream Draw(string text)
        {
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(900, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font("DejaVu Sans", 36))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, font, Brushes.Black, 10, 20);
                bitmap.Save(stream, ImageFormat.Png);
            }
            stream.Position = 0;
            return stream;
        }

        [Theory]
        [InlineData("net.pipe")]
        [InlineData("net.tcp")]
        public void RecognizesDrawnWordsOverEachEndpoint(string scheme)
        {
            using (var host = new ProxyHost.ProxyHost(scheme))
            {
                host.Call(p => p.SetRecognize(0, 0, false, false, false));
                Assert.Equal("Hello proxy world", host.Call(p => p.Recognize(Draw("Hello proxy world"))).Trim());
            }
        }

        [Fact]
        public void ReportsWhyAStreamIsNoImageAndClearsTheReasonAfterASuccess()
        {
            using (var host = new ProxyHost.ProxyHost("net.pipe"))
            {
                // Three bytes are no image, so Recognize gives null and keeps a reason for
                // GetExceptionMessage. Because each call has a channel of its own, the reason
                // lives in the proxy, not in a channel.
                Assert.Null(host.Call(p => p.Recognize(new MemoryStream(new byte[] { 1, 2, 3 }))));
                Assert.NotEmpty(host.Call(p => p.GetExceptionMessage()));
                Assert.Equal("Bold text", host.Call(p => p.Recognize(Draw("Bold text"))).Trim());
                Assert.Null(host.Call(p => p.GetExceptionMessage()));
            }
        }

        [Fact]
        public void KeepsTheChosenFormatForLaterCalls()
        {
            using (var host = new ProxyHost.ProxyHost("net.tcp"))
            {
                host.Call(p => p.SetRecognize(0, 1, false, false, false));
                Assert.Contains("ocrx_word", host.Call(p => p.Recognize(Draw("First"))));
                // The second result is still hOCR, so the format chosen by SetRecognize outlives
                // the channel that set it.
                Assert.Contains(">Second<", host.Call(p => p.Recognize(Draw("Second"))));
            }
        }

        [Fact]
        public void ReturnsMinusOneWithoutANameAndZeroWithoutAHost()
        {
            // With no arguments the proxy's Main returns -1; with a name for which no host is
            // waiting, it returns 0.
            Assert.Equal(-1, ProxyHost.ProxyHost.RunProxy());
            Assert.Equal(0, ProxyHost.ProxyHost.RunProxy("NoHost"));
        }
    }
}
