/*
 * Names the requests that the server dispatches on, with Unknown as zero.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace FileCopier.Data.Requests
{
    public enum CommandName
    {
        Unknown = 0,
        IsBuzzy = 1,
        ShutDown = 2,
        CopyFile = 3,
    }
}
