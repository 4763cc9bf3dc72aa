/*
 * Defines the WCF contract a client uses to set recognition options, send an image stream for
 * recognition, and then read the last error message.
 */
using System.IO;
using System.ServiceModel;

namespace FenmeBex.Activities.Shared
{
    [ServiceContract]
    public interface IOcrPuma
    {
        [OperationContract]
        void SetRecognize(int Language, int DocumentType, bool IsDetectPictures, bool IsDetectTables, bool IsKeepFormatting);
        [OperationContract]
        string Recognize(Stream stream);
        [OperationContract]
        string GetExceptionMessage();
    }
}
