/*
 * Marks a shutdown reply, which has no fields. ToXml wraps it in a Response tagged ShutDown, and
 * FromResponse unwraps it.
 */
using System;

namespace FileCopier.Data.Requests
{
    [Serializable]
    public class ResponseShutDown
    {
        public ResponseShutDown()
        {
            // nothing to do here.
        }

        public string ToXml()
        {
            Response r = new Response();
            r.Command = CommandName.ShutDown;
            r.PayLoad = BinarySerializer<ResponseShutDown>.ToBase64(this);
            return DataSerializer<Response>.ToXml(r);
        }

        /// <summary>
        /// Returns null unless the XML parses and names the ShutDown command.
        /// </summary>
        public static ResponseShutDown FromResponse(string xmlResponse)
        {
            ResponseShutDown rsd = null;
            try
            {
                Response r = DataSerializer<Response>.ParseXml(xmlResponse);
                if (r.NeedShutDown)
                {
                    rsd = BinarySerializer<ResponseShutDown>.FromBase64(r.PayLoad);
                }
            }
            catch
            {
                rsd = null;
            }
            return rsd;
        }
    }
}
