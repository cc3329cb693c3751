using System;

namespace FileCopier.Data.Requests
{
    [Serializable]
    public class ResponseFileCopy
    {
        public ResponseFileCopy()
        {
        }

        /// <summary>
        /// Kept as an int: the payload binder lets no type but this one through, and an enum
        /// field would name its own type in the payload.
        /// </summary>
        private int fileCopyStatus = (int)FileCopyStatus.CopyFails;

        public FileCopyStatus FileCopyStatus
        {
            get { return (FileCopyStatus)fileCopyStatus; }
            set { fileCopyStatus = (int)value; }
        }

        public string ToXml()
        {
            Response response = new Response();
            response.Command = CommandName.CopyFile;
            response.PayLoad = BinarySerializer<ResponseFileCopy>.ToBase64(this);
            return DataSerializer<Response>.ToXml(response);
        }

        /// <summary>
        /// Returns null when the XML or the payload cannot be read.
        /// </summary>
        public static ResponseFileCopy FromResponse(string xmlResponse)
        {
            ResponseFileCopy rfc = null;
            try
            {
                Response r = DataSerializer<Response>.ParseXml(xmlResponse);
                rfc = BinarySerializer<ResponseFileCopy>.FromBase64(r.PayLoad);
            }
            catch
            {
                rfc = null;
            }
            return rfc;
        }
    }
}
