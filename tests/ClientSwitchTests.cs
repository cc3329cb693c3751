/*
 * Runs the client switches as separate FileCopier processes, mostly against a server started for
 * the test, and checks their exit codes and printed output. A test that starts a server keeps it
 * in server, and TearDown kills it, so no server outlives its test. Exit codes are compared
 * through ExitCode, which keeps only the low byte, as the shell reports it.
 */
using System.Threading;
using FileCopier.Switches;
using NUnit.Framework;

namespace FileCopier.Tests
{
    [TestFixture]
    public class ClientSwitchTests
    {
        private FileCopierProcess server;
        private string output;

        [TearDown]
        public void StopServer()
        {
            if (server != null) server.Kill();
            server = null;
        }

        [Test]
        public void QueryAvailableAsksTheServer()
        {
            server = FileCopierProcess.StartServer();
            Assert.AreEqual(FileCopierProcess.ExitCode((int)FileCopierCode.QueryAvailable), FileCopierProcess.Run("-qa", out output));
            // -qa prints the server's XML answer, which must report that the server is not busy
            // and name drive E:\.
            StringAssert.Contains("IsBuzzy=\"false\" DriverLetter=\"E:\\\"", output);
        }

        [Test]
        public void HelpListsEverySwitch()
        {
            server = FileCopierProcess.StartServer();
            Assert.AreEqual(0, FileCopierProcess.Run("-h", out output));
            foreach (string line in new string[] { "-CopyFileCommand (-cfc)", "-Help (-h)", "-Force (-f)", "-QueryAvailable (-qa)", "-ShutDown (-sd)", "-Test" })
            {
                StringAssert.Contains(line, output);
            }
        }

        [Test]
        public void ShutDownEndsTheServer()
        {
            server = FileCopierProcess.StartServer();
            Assert.AreEqual(FileCopierProcess.ExitCode((int)FileCopierCode.ShutDown), FileCopierProcess.Run("-sd", out output));
            // The server must then end by itself with exit code 0; if it does not, its error
            // output is shown.
            Assert.AreEqual(0, server.WaitForExit(out output), server.Error);
        }

        [Test]
        public void ServerStartedByQueryAvailableIsTheRunningInstance()
        {
            // No server runs: -qa starts one and asks it; once -qa has ended, that server still
            // counts as the first instance, so -h only prints the help.
            Assert.AreEqual(FileCopierProcess.ExitCode((int)FileCopierCode.QueryAvailable), FileCopierProcess.Run("-qa", out output));
            // The server that -qa started must be shut down even if the asserts fail, or it would
            // still be answering in later tests.
            try
            {
                Assert.AreEqual(0, FileCopierProcess.Run("-h", out output));
                StringAssert.Contains("-Help (-h)", output);
            }
            finally
            {
                Assert.AreEqual(FileCopierProcess.ExitCode((int)FileCopierCode.ShutDown), FileCopierProcess.Run("-sd", out output));
                // Polls the pipe up to 20 times, 250 ms apart (about five seconds), until no
                // server answers, so the next test does not meet this server.
                for (int i = 0; i < 20 && FileCopierProcess.Send("ping") != string.Empty; i++) Thread.Sleep(250);
            }
        }
    }
}
