/*
 * Client mode that asks the server whether it is busy and prints the parsed reply as indented XML
 * on standard output. It returns 257 when the server is free, or -257 when the parsed reply is
 * null or reports busy.
 */
using System;
using System.Linq;
using System.Text;
using FileCopier.Run.Implement;
using System.IO;
using FileCopier.Data;
using System.Xml;
using FileCopier.Data.Requests;
using FileCopier.Switches;

namespace FileCopier.Run
{
    public class QueryAvailable : ApplicationBase, IApplicationRun
    {
        public int Run()
        {
            int returnCode = (int)FileCopierCode.QueryAvailable;

            Command command = Command.CommandBuzzy;
            string commandStr = DataSerializer<Command>.ToXml(command);

            string response = string.Empty;
            SendMessage(commandStr, out response);
            ResponseBuzzy respBuzz = ResponseBuzzy.FromResponse(response);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            // The XmlWriter leaves tw open. The using block then disposes tw, which flushes it
            // into ms, and ToArray still works on the closed MemoryStream.
            settings.CloseOutput = false;
            using (MemoryStream ms = new MemoryStream())
            {
                using (TextWriter tw = new StreamWriter(ms))
                using (XmlWriter xw = XmlWriter.Create(tw, settings))
                {
                    DataSerializer<ResponseBuzzy>.ToXml(respBuzz, xw);
                }
                string s = Encoding.UTF8.GetString(ms.ToArray());
                Console.WriteLine(s);
            }

            if (respBuzz == null || respBuzz.IsBuzzy)
            {
                returnCode = -(int)FileCopierCode.QueryAvailable;
            }

            return returnCode;
        }

    }
}
