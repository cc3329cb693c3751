/*
 * Holds four strings that a disc's Autorun.inf names, each kept in a field and read and written by
 * XmlSerializer as an attribute of the AutoRun element rather than as a child element.
 */
using System;
using System.Xml.Serialization;

namespace FileCopier.Data
{
    /// <summary>
    /// What the Autorun.inf of a disc names.
    /// </summary>
    [Serializable]
    public class AutoRun
    {
        /// <summary>
        /// Every field starts empty rather than null, so XmlSerializer writes each attribute, with
        /// an empty value, even when it was never set.
        /// </summary>
        private string iconFile = string.Empty;
        private string executable = string.Empty;
        private string arguments = string.Empty;
        private string label = string.Empty;

        [XmlAttribute]
        public string IconFile
        {
            get { return iconFile; }
            set { iconFile = value; }
        }

        [XmlAttribute]
        public string Executable
        {
            get { return executable; }
            set { executable = value; }
        }

        [XmlAttribute]
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        [XmlAttribute]
        public string Label
        {
            get { return label; }
            set { label = value; }
        }
    }
}
