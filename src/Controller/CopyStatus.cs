/*
 * Two event argument types for status notifications: one carries free text, the other a
 * FileCopyStatus. When built with the parameterless constructor, they start as an empty string and
 * FileCopyStatus.CopyFails, so an unset status reads as a failure.
 */
using System;
using FileCopier.Data.Requests;

namespace FileCopier.Controller
{
    public class StatusEventArg : EventArgs
    {
        private string status = string.Empty;
        
        public StatusEventArg ()
        {
        }

        public StatusEventArg(string status)
        {
            this.status = status;
        }
        
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

    }

    public class FileCopyStatusEventArg : EventArgs
    {
        private FileCopyStatus status = FileCopyStatus.CopyFails;

        public FileCopyStatusEventArg()
        {
        }

        public FileCopyStatusEventArg(FileCopyStatus status)
        {
            this.status = status;
        }
        
        public FileCopyStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
