/*
 * Checks that responses and commands survive a round trip through their XML form, and that
 * unreadable or mismatched XML gives null. Each response's ToXml output is fed back to its own
 * FromResponse, while commands go out through DataSerializer and back through Command.FromXml.
 */
using FileCopier.Data;
using FileCopier.Data.Requests;
using NUnit.Framework;

namespace FileCopier.Tests
{
    [TestFixture]
    public class ResponseTests
    {
        [Test]
        public void ResponsesComeBackFromTheirXml()
        {
            ResponseBuzzy buzzy = new ResponseBuzzy();
            buzzy.IsBuzzy = true;
            buzzy.DriverLetter = "E:\\";
            ResponseBuzzy buzzyBack = ResponseBuzzy.FromResponse(buzzy.ToXml());
            Assert.IsTrue(buzzyBack.IsBuzzy);
            Assert.AreEqual("E:\\", buzzyBack.DriverLetter);

            ResponseFileCopy copy = new ResponseFileCopy();
            // A fresh ResponseFileCopy reads back as CopyFails, so a copy counts as failed until
            // its status is set.
            Assert.AreEqual(FileCopyStatus.CopyFails, ResponseFileCopy.FromResponse(copy.ToXml()).FileCopyStatus);
            copy.FileCopyStatus = FileCopyStatus.CopyOk;
            Assert.AreEqual(FileCopyStatus.CopyOk, ResponseFileCopy.FromResponse(copy.ToXml()).FileCopyStatus);

            Assert.IsNotNull(ResponseShutDown.FromResponse(new ResponseShutDown().ToXml()));
        }

        [Test]
        public void UnreadableResponsesGiveNull()
        {
            // Covers null, empty text, the server's plain-text reply to an unknown command, and
            // well-formed XML whose payload can't be read; every parser must give null for all
            // four.
            foreach (string xml in new string[] { null, "", "Unknown Command", "<Response Command=\"IsBuzzy\"><PayLoad>!!</PayLoad></Response>" })
            {
                Assert.IsNull(ResponseBuzzy.FromResponse(xml), xml);
                Assert.IsNull(ResponseFileCopy.FromResponse(xml), xml);
                Assert.IsNull(ResponseShutDown.FromResponse(xml), xml);
            }
            // A payload of another type is refused, and only a ShutDown answer means shut down.
            Assert.IsNull(ResponseBuzzy.FromResponse(new ResponseFileCopy().ToXml()));
            Assert.IsNull(ResponseShutDown.FromResponse(new ResponseBuzzy().ToXml()));
        }

        [Test]
        public void CommandsComeBackFromTheirXml()
        {
            Command command = Command.CommandCopyFile;
            command.CommandArgs.Add("/tmp/c.xml");
            Command back = Command.FromXml(DataSerializer<Command>.ToXml(command));
            Assert.AreEqual(CommandName.CopyFile, back.Name);
            Assert.AreEqual(new string[] { "/tmp/c.xml" }, back.CommandArgs.ToArray());
            // Text that isn't command XML gives a Command named Unknown rather than null.
            Assert.AreEqual(CommandName.Unknown, Command.FromXml("no command").Name);
        }
    }
}
