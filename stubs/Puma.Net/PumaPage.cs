// Stands in for the Puma.Net OCR library, whose engine is Windows native code: it keeps only the members
// that PumaOcrProxy calls and hands the recognition on to Debian's tesseract command.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Puma.Net
{
    /// <summary>
    /// Saves the bitmap as a PNG temp file and runs tesseract on it, with the language code picked
    /// by the enum value. It then copies the .txt or .hocr output to fileName. RecognizeToFile
    /// reads only Language and FileFormat; the other settings are just stored.
    /// </summary>
    public enum PumaLanguage : short
    {
        English = 0,
        German = 1,
        French = 2,
        Spanish = 3,
        Russian = 4
    }

    public enum PumaFileFormat
    {
        Txt = 0,
        Html = 1
    }

    public class PumaFontSettings
    {
        public bool DetectBold { get; set; }
        public bool DetectItalic { get; set; }
        public bool DetectSize { get; set; }
    }

    public class PumaPage
    {
        private static readonly string[] LanguageCodes = { "eng", "deu", "fra", "spa", "rus" };

        private readonly Bitmap bitmap;

        public PumaPage(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public PumaLanguage Language { get; set; }
        public PumaFileFormat FileFormat { get; set; }
        public bool AutoRotateImage { get; set; }
        public int ScaleImage { get; set; }
        public bool ImproveDotMatrix { get; set; }
        public bool EnableSpeller { get; set; }
        public bool RecognizePictures { get; set; }
        public bool RecognizeTables { get; set; }
        public bool UseTextFormating { get; set; }
        public PumaFontSettings FontSettings { get; } = new PumaFontSettings();

        /// <summary>
        /// Runs tesseract on the page and writes its text, or its hOCR for the HTML format, to fileName.
        /// </summary>
        public void RecognizeToFile(string fileName)
        {
            bool html = FileFormat == PumaFileFormat.Html;
            string image = Path.GetTempFileName();
            // tesseract adds .txt, or .hocr with the hocr config, to the output base it is given,
            // which here is the image path itself.
            string result = image + (html ? ".hocr" : ".txt");
            try
            {
                bitmap.Save(image, ImageFormat.Png);
                var startInfo = new ProcessStartInfo("tesseract", string.Format("\"{0}\" \"{0}\" -l {1}{2}",
                    image, LanguageCodes[(int)Language], html ? " hocr" : ""))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new InvalidOperationException(error.Trim());
                }
                File.Copy(result, fileName, true);
            }
            finally
            {
                File.Delete(image);
                File.Delete(result);
            }
        }
    }
}
