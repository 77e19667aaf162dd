/*
 * Lists the states of an upload, with None as the default value 0.
 */
namespace Weltezo.Acw.Upload
{
    public enum AcwUploadStatus
    {
        None,
        InProgress,
        Complete,
        Error,
        WaitingToUpload,
    }
}
