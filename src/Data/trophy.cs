using System;

namespace FileCopier.Data
{
    /// <summary>
    /// Root of the copy command file.
    /// </summary>
    [Serializable]
    public class trophy
    {
        private FileCopierCommand fileCopierCommand = new FileCopierCommand();

        public FileCopierCommand FileCopierCommand
        {
            get { return fileCopierCommand; }
            set { fileCopierCommand = value; }
        }
    }
}
