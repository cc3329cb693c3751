using System;
using AppModule.InterProcessComm;
using FileCopier.Controller;
using FileCopier.Interfaces;

namespace FileCopier.Run.Implement
{
    /// <summary>
    /// Base of the runs: the controller singleton and the client side of the pipe.
    /// </summary>
    public class ApplicationBase
    {
        protected ApplicationController ApplicationController
        {
            get { return ApplicationController.Singleton; }
        }

        protected ILogController LogController
        {
            get { return ApplicationController.Singleton; }
        }

        /// <summary>
        /// Sends one request to the server and reads its answer. When no server answers, the
        /// error goes to standard error and response stays empty.
        /// </summary>
        protected void SendMessage(string request, out string response)
        {
            response = string.Empty;
            IInterProcessConnection connection = null;
            try
            {
                connection = ApplicationController.ClientConnection;
                connection.Connect();
                connection.Write(request);
                response = connection.Read();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }
    }
}
