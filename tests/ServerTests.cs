/*
 * Starts a real server process and checks that it answers an unknown command with plain text and a
 * ShutDown command with a readable ShutDown response.
 */
using FileCopier.Data;
using FileCopier.Data.Requests;
using NUnit.Framework;

namespace FileCopier.Tests
{
    [TestFixture]
    public class ServerTests
    {
        [Test]
        public void ServerAnswersOverThePipe()
        {
            FileCopierProcess server = FileCopierProcess.StartServer();
            try
            {
                Assert.AreEqual("Unknown Command", FileCopierProcess.Send("no command"));
                string answer = FileCopierProcess.Send(DataSerializer<Command>.ToXml(Command.CommandShutDown));
                Assert.IsNotNull(ResponseShutDown.FromResponse(answer), answer + server.Error);
            }
            finally
            {
                // Runs in finally so the server process is stopped even when an assertion fails.
                server.Kill();
            }
        }
    }
}
