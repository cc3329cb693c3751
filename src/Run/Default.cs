/*
 * Server mode: each Run builds a new ApplicationServer and returns its exit code.
 */
using FileCopier.Run.Implement;
using FileCopier.Data;
using FileCopier.Data.Requests;

namespace FileCopier.Run
{
    public class Default : IApplicationRun
    {
        /// <summary>
        /// A new server object is created on every read; nothing is cached.
        /// </summary>
        private IApplicationRun CurrentApplication
        {
            get
            {
                return new ApplicationServer();
            }
        }


        public int Run()
        {
            return CurrentApplication.Run();
        }
    }
}
