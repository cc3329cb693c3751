/*
 * Outcome codes a server reports back for a copy-file request.
 */
namespace FileCopier.Data.Requests
{
    public enum FileCopyStatus
    {
        CopyOk,
        CopyFails,
        DestNotEmpty,
    }
}
