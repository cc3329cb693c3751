using System;
using System.Collections.Generic;

namespace FileCopier.Data
{
    /// <summary>
    /// List of the files and folders to copy.
    /// </summary>
    [Serializable]
    public class CopyPathCollection : List<CopyPath>
    {
    }
}
