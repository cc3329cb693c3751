/*
 * Offline test mode that copies locally instead of through the server. It loads
 * FileCopierCommand.xml from the working directory, deletes and recreates C:\CDRom, then copies
 * each CopyPath of the command beneath that folder. It returns 258, or -258 if any step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileCopier.Data;
using FileCopier.Switches;

namespace FileCopier.Run
{
    public class Test : IApplicationRun
    {
        /// <summary>
        /// Root under which every destination is placed; it is wiped on each run.
        /// </summary>
        private readonly string TempPath = @"C:\CDRom";

        public int Run()
        {
            int returnCode = (int)FileCopierCode.CopyFileCommand;
            try
            {
                string trophyPath = @"FileCopierCommand.xml";
                trophy trop = DataSerializer<trophy>.LoadXml(trophyPath);
                Console.Error.WriteLine(DataSerializer<FileCopierCommand>.ToXml(trop.FileCopierCommand));
                ReCreateTempDirectory();
                ProcessCopy(trop.FileCopierCommand);
            }
            catch
            {
                returnCode = -(int)FileCopierCode.CopyFileCommand;          
            }

            return returnCode;
        }

        /// <summary>
        /// First tries a recursive delete. If that throws, it clears the read-only flag on every
        /// file, deletes the files one by one and retries the directory delete.
        /// </summary>
        private void ReCreateTempDirectory()
        {
            if (Directory.Exists(TempPath))
            {
                try
                {
                    Directory.Delete(TempPath, true);
                }
                catch
                {
                    string[] files = Directory.GetFiles(TempPath, "*.*", SearchOption.AllDirectories);
                    foreach (string fileName in files)
                    {
                        FileInfo fi = new FileInfo(fileName);
                        fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
                        fi.Delete();
                    }
                    Directory.Delete(TempPath, true);
                }
            }
            Directory.CreateDirectory(TempPath);
        }

        private void ProcessCopy(FileCopierCommand copyCommand)
        {
            foreach (CopyPath copyPath in copyCommand.CopyPathes)
            {
                ProcessCopy(copyPath);
            }
        }

        /// <summary>
        /// Copies the files of the current level first, then recurses into each subdirectory,
        /// targeting a folder of the same name under dirDst. A failed file copy is logged and
        /// rethrown, which stops the rest. With overrideFiles false, an existing target file makes
        /// CopyTo throw.
        /// </summary>
        public static void XCopy(DirectoryInfo dirSrc, DirectoryInfo dirDst, bool overrideFiles)
        {
            if (!dirDst.Exists) dirDst.Create();

            // Get files
            FileInfo[] files = dirSrc.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo file in files)
            {
                try
                {
                    string destFileName = Path.Combine(dirDst.FullName, file.Name);
                    file.CopyTo(destFileName, overrideFiles);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    throw;
                }
            }

            // Sub-directories
            DirectoryInfo[] dirs = dirSrc.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                DirectoryInfo dstSubDir = new DirectoryInfo(Path.Combine(dirDst.FullName, dir.Name));
                XCopy(dir, dstSubDir, overrideFiles);
            }
        }

        private void ProcessCopy(CopyPath copyPath)
        {
            Console.Error.WriteLine("{0} -> {1}", copyPath.Source, copyPath.Destination);
            string originPath = copyPath.Source;
            DirectoryInfo diOrigin = new DirectoryInfo(originPath);
            // Leading slashes are stripped because a rooted second argument would make
            // Path.Combine drop TempPath. For example, \docs\a.txt becomes C:\CDRom\docs\a.txt.
            string targetPath = copyPath.Destination.TrimStart(@"/\".ToCharArray());
            targetPath = Path.Combine(TempPath, targetPath);
            // A directory source is copied recursively with overwrite. Anything else is copied as
            // a single file to targetPath, whose parent folder must already exist.
            if (diOrigin.Exists)
            {
                DirectoryInfo diTarget = new DirectoryInfo(targetPath);
                XCopy(diOrigin, diTarget, true);
            }
            else
            {
                FileInfo fi = new FileInfo(copyPath.Source);
                fi.CopyTo(targetPath, true);
            }
        }
    }
}
