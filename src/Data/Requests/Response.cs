/*
 * Defines the XML reply envelope, a command name plus a text payload, and a helper that turns a
 * serializable object into base64 text with BinaryFormatter and back. Typed replies put their
 * base64 form into PayLoad and serialize the envelope as XML.
 */
using System;

namespace FileCopier.Data.Requests
{
    [Serializable]
    public class Response {

        public Response() { }

        private CommandName command = CommandName.Unknown;

        [System.Xml.Serialization.XmlAttribute]
        public CommandName Command
        {
            get { return command; }
            set { command = value; }
        }
                
        private string payLoad = string.Empty;
        public string PayLoad
        {
            get { return payLoad; }
            set { payLoad = value; }
        }

        /// <summary>
        /// True only for a ShutDown reply.
        /// </summary>
        public bool NeedShutDown
        {
            get { return this.command == CommandName.ShutDown; }
        }
    }

    public sealed class BinarySerializer<T> where T : new()
    {
        /// <summary>
        /// Only lets the payload type itself be deserialized.
        /// </summary>
        private sealed class PayloadBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(T).FullName) return typeof(T);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
            }
        }

        /// <summary>
        /// T must be marked serializable, or Serialize throws. Reading the array after Close is
        /// allowed for MemoryStream, and an empty array gives an empty string.
        /// </summary>
        public static string ToBase64(T t)
        {
            // base64 encoded: byte[] -> string
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            byte[] data = new byte[] { };
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bin.Serialize(ms, t);
                ms.Close();
                data = ms.ToArray();
            }

            string encodedString = string.Empty;
            if (data.Length > 0)
            {
                encodedString = Convert.ToBase64String(data);
            }
            return encodedString;
        }

        /// <summary>
        /// Null or empty input, invalid base64, a payload naming another type and any other failure
        /// all return default(T).
        /// </summary>
        public static T FromBase64(string base64)
        {
            T t = default(T);
            base64 = base64 ?? string.Empty;
            if (string.Empty == base64) return t;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bin.Binder = new PayloadBinder();
            try
            {
                // decode: string -> byte[] -> object
                byte[] decodedData = Convert.FromBase64String(base64);
                using (System.IO.MemoryStream data = new System.IO.MemoryStream(decodedData, false))
                {
                    t = (T)bin.Deserialize(data);
                }
            }
            catch
            {
                t = default(T);
            }
            return t;
        }
    }
}
