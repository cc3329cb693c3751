using System;
using System.Collections.Generic;

namespace FileCopier.Data.Requests
{
    /// <summary>
    /// List of command arguments.
    /// </summary>
    [Serializable]
    public class ArgList : List<string>
    {
    }
}
