/*
 * Checks how whole command lines parsed into FileCopierSwitches decide the mode and the copy-file
 * path.
 */
using CommandLineHelper;
using FileCopier.Switches;
using NUnit.Framework;

namespace FileCopier.Tests
{
    [TestFixture]
    public class SwitchTests
    {
        private static FileCopierSwitches Parse(string arguments)
        {
            FileCopierSwitches switches = new FileCopierSwitches();
            // The executable path, which has a space in it, comes first because Parser reads a
            // whole command line.
            new Parser("/opt/File Copier/FileCopier.exe " + arguments, switches).Parse();
            return switches;
        }

        [Test]
        public void ModeFollowsTheSwitchesPriority()
        {
            // Priority runs Help, ForceServer, QueryAvailable, QueryShutDown, then
            // CopyFileCommand; no switches also gives Help, switch case doesn't matter and unknown
            // words are ignored.
            Assert.AreEqual(FileCopierMode.Help, Parse("").FileCopierMode);
            Assert.AreEqual(FileCopierMode.Help, Parse("-f -h").FileCopierMode);
            Assert.AreEqual(FileCopierMode.ForceServer, Parse("-qa /Force").FileCopierMode);
            Assert.AreEqual(FileCopierMode.QueryAvailable, Parse("-sd -QA").FileCopierMode);
            Assert.AreEqual(FileCopierMode.QueryShutDown, Parse("-cfc:/tmp/c.xml -ShutDown").FileCopierMode);
            Assert.AreEqual(FileCopierMode.CopyFileCommand, Parse("-cfc:/tmp/c.xml unknown -x").FileCopierMode);
        }

        [Test]
        public void CopyFileCommandLosesItsQuotes()
        {
            Assert.AreEqual("/tmp/a b.xml", Parse("-cfc:\"/tmp/a b.xml\"").CopyFileCommand);
            Assert.AreEqual("/tmp/a b.xml", Parse("\"-CopyFileCommand:/tmp/a b.xml\"").CopyFileCommand);
            // An empty quoted path counts as no path, so the mode falls back to Help.
            Assert.AreEqual(FileCopierMode.Help, Parse("-cfc:\"\"").FileCopierMode);
        }
    }
}
