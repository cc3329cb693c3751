using System;
using System.Diagnostics;
using System.IO;
using FileCopier.Controller;

namespace FileCopier.Tests
{
    /// <summary>
    /// Runs FileCopier.exe as a user does, with the stand-in libraries beside it and a burn area
    /// of the tests' own.
    /// </summary>
    public class FileCopierProcess
    {
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(ApplicationController).Assembly.Location);
        public static readonly string BurnArea = Path.Combine(Path.GetTempPath(), "FileCopierTestsBurnArea");

        private readonly Process process = new Process();
        private readonly string outputFile = Path.GetTempFileName();
        private readonly string errorFile = Path.GetTempFileName();

        static FileCopierProcess()
        {
            // The shell32 stand-in of this process reads it too.
            Environment.SetEnvironmentVariable("CDBURN_AREA", BurnArea);
        }

        /// <summary>
        /// Its output goes to files: a server that -qa starts keeps what it inherits open.
        /// </summary>
        public FileCopierProcess(string arguments)
        {
            process.StartInfo = new ProcessStartInfo("sh", string.Format(
                "-c 'exec mono --debug FileCopier.exe {0} >{1} 2>{2}'", arguments, outputFile, errorFile));
            process.StartInfo.WorkingDirectory = BinFolder;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = BinFolder;
            process.StartInfo.EnvironmentVariables["CDBURN_AREA"] = BurnArea;
            process.Start();
        }

        public string Error
        {
            get { return File.ReadAllText(errorFile); }
        }

        /// <summary>
        /// Waits for the end and gives the exit code as the shell shows it.
        /// </summary>
        public int WaitForExit(out string output)
        {
            if (!process.WaitForExit(30000))
            {
                process.Kill();
                NUnit.Framework.Assert.Fail("FileCopier did not end: " + Error);
            }
            output = File.ReadAllText(outputFile);
            return process.ExitCode;
        }

        public bool HasExited
        {
            get { return process.HasExited; }
        }

        public void Kill()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// Runs one client switch to its end.
        /// </summary>
        public static int Run(string arguments, out string output)
        {
            return new FileCopierProcess(arguments).WaitForExit(out output);
        }

        /// <summary>
        /// The exit code a FileCopierCode becomes in the shell.
        /// </summary>
        public static int ExitCode(int code)
        {
            return code & 0xFF;
        }

        /// <summary>
        /// Starts the server and waits until its pipe answers.
        /// </summary>
        public static FileCopierProcess StartServer()
        {
            FileCopierProcess server = new FileCopierProcess("-f");
            for (int i = 0; i < 60 && !server.HasExited; i++)
            {
                if (Send("ping") != string.Empty) return server;
                System.Threading.Thread.Sleep(500);
            }
            server.Kill();
            NUnit.Framework.Assert.Fail("The server did not answer: " + server.Error);
            return null;
        }

        /// <summary>
        /// Sends one request as the client runs do; empty when nobody answers.
        /// </summary>
        public static string Send(string request)
        {
            string response;
            new PipeClient().SendMessage(request, out response);
            return response;
        }

        private class PipeClient : FileCopier.Run.Implement.ApplicationBase
        {
            public new void SendMessage(string request, out string response)
            {
                base.SendMessage(request, out response);
            }
        }
    }
}
