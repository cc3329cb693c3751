using System;
using System.Xml.Serialization;

namespace FileCopier.Data
{
    /// <summary>
    /// A file or folder to copy, and where it goes below the staging folder.
    /// </summary>
    [Serializable]
    public class CopyPath
    {
        private string source = string.Empty;
        private string destination = string.Empty;

        [XmlAttribute]
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        [XmlAttribute]
        public string Destination
        {
            get { return destination; }
            set { destination = value; }
        }
    }
}
