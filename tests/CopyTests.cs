/*
 * Drives the copy switches end to end. Before each test, the source tree and the burn area are
 * rebuilt from scratch. Each test writes a copy command naming one file and one folder, then runs
 * FileCopier as a separate process against a server. It then checks the exit codes, the burn log
 * in the server's standard error, and what stays in the burn area. Copied and Refused are the
 * shell exit codes of the CopyFileCommand code and of its negation. One test calls both XCopy
 * routines directly.
 */
using System.IO;
using System.Linq;
using System.Threading;
using FileCopier.Switches;
using FileCopier.Utils;
using NUnit.Framework;

namespace FileCopier.Tests
{
    [TestFixture]
    public class CopyTests
    {
        private static readonly string Sources = Path.Combine(Path.GetTempPath(), "FileCopierTestsSources");
        private static readonly int Copied = FileCopierProcess.ExitCode((int)FileCopierCode.CopyFileCommand);
        /// <summary>
        /// ExitCode keeps the low byte, so the negated code becomes a distinct positive exit code:
        /// for a code of 5, Copied is 5 and Refused is 251.
        /// </summary>
        private static readonly int Refused = FileCopierProcess.ExitCode(-(int)FileCopierCode.CopyFileCommand);
        private FileCopierProcess server;
        private string output;

        [SetUp]
        public void MakeSources()
        {
            // Both folders are deleted first, so files left by an earlier run cannot mix into the
            // copy, the burn area or the checks.
            foreach (string folder in new string[] { Sources, FileCopierProcess.BurnArea })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(FileCopierProcess.BurnArea);
            Directory.CreateDirectory(Path.Combine(Sources, "photos/sub"));
            File.WriteAllText(Path.Combine(Sources, "report.txt"), "report");
            File.WriteAllText(Path.Combine(Sources, "photos/a.jpg"), "a");
            File.WriteAllText(Path.Combine(Sources, "photos/sub/b.jpg"), "b");
        }

        [TearDown]
        public void StopServer()
        {
            if (server != null) server.Kill();
            server = null;
        }

        private static string WriteCommand(string path)
        {
            File.WriteAllText(path, string.Format(
                "<trophy><FileCopierCommand><CopyPathes>" +
                "<CopyPath Source=\"{0}/report.txt\" Destination=\"/report.txt\" />" +
                "<CopyPath Source=\"{0}/photos\" Destination=\"/My Docs\" />" +
                "</CopyPathes></FileCopierCommand></trophy>", Sources));
            return path;
        }

        [Test]
        public void CopyFileCommandStagesTheFilesAndBurnsThem()
        {
            server = FileCopierProcess.StartServer();
            string command = WriteCommand(Path.Combine(Sources, "command.xml"));
            Assert.AreEqual(Copied, FileCopierProcess.Run("-cfc:\"" + command + "\"", out output));
            // An accepted command file no longer exists once the client has ended.
            Assert.IsFalse(File.Exists(command));
            // Waits up to 40 times, 250 ms apart, for the last file to be burnt. The log names the
            // folder My_Docs: the space in "/My Docs" has become an underscore.
            for (int i = 0; i < 40 && !server.Error.Contains("Burn: My_Docs/sub/b.jpg"); i++) Thread.Sleep(250);
            StringAssert.Contains("Burn: report.txt", server.Error);
            StringAssert.Contains("Burn: My_Docs/a.jpg", server.Error);
            StringAssert.Contains("Burn: My_Docs/sub/b.jpg", server.Error);
            // Once burnt, nothing may stay in the burn area.
            Assert.IsEmpty(Directory.GetFileSystemEntries(FileCopierProcess.BurnArea));
        }

        [Test]
        public void TestCopiesIntoItsStagingFolder()
        {
            WriteCommand(Path.Combine(FileCopierProcess.BinFolder, "FileCopierCommand.xml"));
            // On Mono the backslash is no path separator, so "C:\\CDRom" is not rooted, and
            // staging is a folder with that literal name inside BinFolder.
            string staging = Path.Combine(FileCopierProcess.BinFolder, "C:\\CDRom");
            Assert.AreEqual(Copied, FileCopierProcess.Run("-Test", out output));
            Assert.AreEqual("report", File.ReadAllText(Path.Combine(staging, "report.txt")));
            Assert.AreEqual("b", File.ReadAllText(Path.Combine(staging, "My Docs/sub/b.jpg")));
        }

        [Test]
        public void XCopyFailsWhenAFileCannotBeWritten()
        {
            DirectoryInfo photos = new DirectoryInfo(Path.Combine(Sources, "photos"));
            DirectoryInfo target = Directory.CreateDirectory(Path.Combine(Sources, "target"));
            CancelArgs cancelArgs = new CancelArgs();
            // The cancel check always answers false, so neither copy is cancelled.
            cancelArgs.FetchCancel += delegate { return false; };
            // FileShare.None keeps a.jpg open for writing, so each XCopy fails to overwrite it and
            // must throw IOException.
            using (new FileStream(Path.Combine(target.FullName, "a.jpg"), FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Assert.Throws<IOException>(() => FileUtils.XCopy(photos, ref target, true, delegate { }, false, cancelArgs));
                Assert.Throws<IOException>(() => FileCopier.Run.Test.XCopy(photos, target, true));
            }
        }

        [Test]
        public void CopyIsRefusedForAFileThatIsNoCommand()
        {
            server = FileCopierProcess.StartServer();
            string command = Path.Combine(Sources, "report.txt");
            // report.txt is no copy command, so the copy is refused, the file is kept and nothing
            // reaches the burn area.
            Assert.AreEqual(Refused, FileCopierProcess.Run("-cfc:" + command, out output));
            Assert.IsTrue(File.Exists(command));
            Assert.IsEmpty(Directory.GetFileSystemEntries(FileCopierProcess.BurnArea));
        }

        [Test]
        public void CopyIsRefusedWhileBusy()
        {
            // A file left in the burn area holds the first copy at the Confirm Replace box, busy.
            File.WriteAllText(Path.Combine(FileCopierProcess.BurnArea, "left.txt"), "left");
            server = FileCopierProcess.StartServer();
            // The first command is accepted even though its copy then waits on the left file. The
            // second, sent while the server is busy, is refused and kept. The burn area must still
            // hold only left.txt.
            Assert.AreEqual(Copied, FileCopierProcess.Run("-cfc:" + WriteCommand(Path.Combine(Sources, "first.xml")), out output));
            string second = WriteCommand(Path.Combine(Sources, "second.xml"));
            Assert.AreEqual(Refused, FileCopierProcess.Run("-cfc:" + second, out output));
            Assert.IsTrue(File.Exists(second));
            Assert.AreEqual(new string[] { "left.txt" }, Directory.GetFileSystemEntries(FileCopierProcess.BurnArea).Select(Path.GetFileName));
        }
    }
}
