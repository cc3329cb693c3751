/*
 * Carries the busy flag and a drive letter in a reply. ToXml packs it into a Response tagged
 * IsBuzzy with a base64 payload, and FromResponse reverses that.
 */
using System;

namespace FileCopier.Data.Requests
{
    [Serializable]
    public class ResponseBuzzy
    {
        public ResponseBuzzy()
        {

        }

        private bool isBuzzy = false;
        private string driverLetter = string.Empty;
        [System.Xml.Serialization.XmlAttribute]
        public bool IsBuzzy
        {
            get { return isBuzzy; }
            set { isBuzzy = value; }
        }
        [System.Xml.Serialization.XmlAttribute]
        public string DriverLetter
        {
            get { return driverLetter; }
            set { driverLetter = value; }
        }

        public string ToXml()
        {
            Response response = new Response();
            response.Command = CommandName.IsBuzzy;
            response.PayLoad = BinarySerializer<ResponseBuzzy>.ToBase64(this);
            return DataSerializer<Response>.ToXml(response);
        }
        
        /// <summary>
        /// Returns null if any step fails, such as XML that does not parse; the envelope's command
        /// name is not checked.
        /// </summary>
        public static ResponseBuzzy FromResponse(string xmlResponse)
        {
            ResponseBuzzy rb = null;
            try
            {
                Response r = DataSerializer<Response>.ParseXml(xmlResponse);
                rb = BinarySerializer<ResponseBuzzy>.FromBase64(r.PayLoad);
            }
            catch
            {
                rb = null;
            }
            return rb;
        }
    }
}
