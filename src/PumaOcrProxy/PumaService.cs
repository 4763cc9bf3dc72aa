/*
 * Exposes the Puma OCR engine through IOcrPuma as a single shared instance that serves one call at
 * a time. Settings stored by SetRecognize therefore stay in effect for later Recognize calls from
 * any client. Recognize decodes the stream as a bitmap, applies those settings, lets the engine
 * write its output to a temporary file, and returns that file's text. Failures are not sent as
 * faults: Recognize returns null and keeps the exception for GetExceptionMessage.
 */
using System;
using System.IO;
using System.Drawing;
using System.ServiceModel;
using FenmeBex.Activities.Shared;

namespace PumaOcrProxy
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class PumaService : IOcrPuma
    {
        private Exception exc;

        private Int32 Language;
        private Int32 DocumentType;
        private Boolean IsDetectPictures;
        private Boolean IsDetectTables;
        private Boolean IsKeepFormatting;

        public String Recognize(Stream stream)
        {
            // Clearing the previous error first means GetExceptionMessage reports only the outcome
            // of the latest Recognize call.
            exc = null;
            try
            {
                Bitmap bmp = new Bitmap(stream);

                Puma.Net.PumaPage pumaPage = new Puma.Net.PumaPage(bmp);
                pumaPage.Language = (Puma.Net.PumaLanguage)((short)Language);
                pumaPage.FileFormat = (Puma.Net.PumaFileFormat)DocumentType;
                pumaPage.AutoRotateImage = false;
                pumaPage.ScaleImage = 210;
                pumaPage.ImproveDotMatrix = true;
                pumaPage.EnableSpeller = true;
                pumaPage.RecognizePictures = IsDetectPictures;
                pumaPage.RecognizeTables = IsDetectTables;
                if (IsKeepFormatting)
                {
                    pumaPage.UseTextFormating = true;
                    pumaPage.FontSettings.DetectBold = true;
                    pumaPage.FontSettings.DetectItalic = true;
                    pumaPage.FontSettings.DetectSize = true;
                }

                // GetTempFileName creates the file the engine writes into. The finally block
                // disposes the bitmap and deletes the file whether or not recognition succeeded. A
                // failed delete is swallowed, so it cannot replace the returned text or the stored
                // error.
                string filetmp = Path.GetTempFileName();
                try
                {
                    pumaPage.RecognizeToFile(filetmp);
                    return File.ReadAllText(filetmp);
                }
                finally
                {
                    bmp.Dispose();
                    try
                    {
                        File.Delete(filetmp);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                exc = e;
            }
            return null;
        }

        public void SetRecognize(int language, int documentType, bool isDetectPictures, bool isDetectTables, bool isKeepFormatting)
        {
            Language = language;
            DocumentType = documentType;
            IsDetectPictures = isDetectPictures;
            IsDetectTables = isDetectTables;
            IsKeepFormatting = isKeepFormatting;
        }

        public String GetExceptionMessage()
        {
            if (exc == null)
                return null;

            return exc.Message;
        }
    }
}
