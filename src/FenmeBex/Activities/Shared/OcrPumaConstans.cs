/*
 * Limits shared by both proxy bindings: how long a send may take, the largest accepted message,
 * and the longest string content.
 */
using System;

namespace FenmeBex.Activities.Shared
{
    public static class OcrPumaConstans
    {
        public static readonly TimeSpan SendTimeout = TimeSpan.FromMinutes(15);

        public const int MaxFileSize = 157286400; //150 MB
        public const int MaxStringLength = 524288000; //500 MB
    }
}
