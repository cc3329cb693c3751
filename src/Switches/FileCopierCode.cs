/*
 * Process exit codes per mode. Default and Help share 0, and client modes return their code
 * negated on failure.
 */
namespace FileCopier.Switches
{
    public enum FileCopierCode
    {
        Default = 0,
        Help = 0,
        QueryAvailable = 257,
        CopyFileCommand = 258,
        ShutDown = 259,
        Unknown = 65535,
    }
}
