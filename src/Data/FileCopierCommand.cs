/*
 * Wraps the list of paths to copy; that list starts empty rather than null.
 */
using System;

namespace FileCopier.Data
{
    [Serializable]
    public class FileCopierCommand
    {
        private CopyPathCollection copyPathes = new CopyPathCollection();

        public CopyPathCollection CopyPathes
        {
            get { return copyPathes; }
            set { copyPathes = value; }
        }
    }
}
