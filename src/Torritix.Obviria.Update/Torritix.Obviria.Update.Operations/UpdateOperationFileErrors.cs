/*
 * File error bit flags that can combine, e.g. DownloadError | HashError = 9.
 */
using System;

namespace Torritix.Obviria.Update.Operations
{
    [Flags]
    internal enum UpdateOperationFileErrors
    {
        NoError = 0,
        DownloadError = 1,
        FileSizeError = 2,
        HashError = 8,
        SignatureError = 4
    }
}
