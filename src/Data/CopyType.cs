/*
 * Enumerates copy target kinds: CD-ROM, USB, network or plain file system.
 */
namespace FileCopier.Data
{
    public enum CopyType
    {
        CDRom,
        USB,
        Network,
        FileSystem
    }
}
