/*
 * File helpers of two kinds. XCopy walks a directory tree recursively, creating target folders,
 * copying files and reporting each file's name and byte length to a progress callback. It stops
 * early once the CancelArgs reports cancel, and its simulate flag walks the tree and reports
 * progress without writing anything. The other helpers call the shell's SHFileOperation through a
 * hand-declared structure to copy, move or recycle. Copy and move return whether that call
 * returned zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FileCopier.Utils
{
    public class FileUtils
    {
        /// <summary>
        /// Rebuilds fi from its directory after the directory passes through
        /// SecureDirectoryFullName, keeping the relative name. For C:\a\b.txt the relative part is
        /// b.txt, which is joined onto di.
        /// </summary>
        public static void SecureFileDirectory(ref FileInfo fi)
        {
            DirectoryInfo di = fi.Directory;
            SecureDirectoryFullName(ref di);
            string nm = fi.FullName;
            nm = nm.Replace(fi.Directory.FullName, string.Empty).TrimStart("\\/".ToCharArray());
            fi = new FileInfo(Path.Combine(di.FullName, nm));
        }

        /// <summary>
        /// Makes sure the file's parent directory exists; DirectoryInfo.Create does nothing when
        /// the directory already exists.
        /// </summary>
        public static void SafeCreateDirectory(ref FileInfo fi)
        {
            SecureFileDirectory(ref fi);
            DirectoryInfo di = fi.Directory;
            SafeCreateDirectory(ref di);
        }

        public static void SecureDirectoryFullName(ref DirectoryInfo di)
        {
        }

        public static void SafeCreateDirectory(ref DirectoryInfo di)
        {
            SecureDirectoryFullName(ref di);
            di.Create();      
        }

        /// <summary>
        /// Returns true when the whole tree was walked and false when it was cancelled. Cancel is
        /// read again here, so the handlers run once more, and with no handler subscribed the
        /// result is false. progress must not be null, because it is invoked without a check.
        /// </summary>
        public static bool XCopy(DirectoryInfo dirSrc, ref DirectoryInfo dirDst, bool overrideFiles, ProgressHandler progress, bool simulate, CancelArgs cancelArgs)
        {
            XCopyArgs(dirSrc, ref dirDst, overrideFiles, progress, simulate, cancelArgs);
            return !cancelArgs.Cancel;
        }

        /// <summary>
        /// Operation codes and flag bits share one enum, so FOF_MULTIDESTFILES equals FO_MOVE and
        /// FOF_SILENT equals FO_RENAME. Their meaning depends on the field they are stored in.
        /// </summary>
        private enum FO_Func : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,

            FOF_NOCONFIRMATION = 0x0010, //  Don't prompt the user.
            FOF_MULTIDESTFILES = 0x0001, //  The pTo member specifies multiple destination files (one for each source file) rather than one directory where all source files are to be deposited.
            FOF_ALLOWUNDO = 0x0040, //  Preserve undo information, if possible.
            FOF_SILENT = 0x0004, //  Don't display a progress dialog box.
            FOF_NOCONFIRMMKDIR = 0x0200, // Don't confrim making an new directory
        }

        // Use interface to show copy dialog
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FO_Func wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            /// <summary>
            /// A 16-bit field, so the flag values are cast down to ushort when assigned.
            /// </summary>
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHFileOperation([In] ref SHFILEOPSTRUCT lpFileOp);

        public static bool CopyFileWithDialog(string from, string to)
        {
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();

            fileop.wFunc = FO_Func.FO_COPY;
            fileop.fFlags = (ushort)(FO_Func.FOF_MULTIDESTFILES |
                             FO_Func.FOF_NOCONFIRMATION |
                             FO_Func.FOF_NOCONFIRMMKDIR);

            // SHFileOperation expects lists ending in two nulls. The appended '\0' plus the
            // terminator added by marshaling supply both.
            fileop.pFrom = from + '\0';
            fileop.pTo = to + '\0';

            // Zero means the call succeeded; fAnyOperationsAborted is not read.
            return 0 == SHFileOperation(ref fileop);
        }

        public static void DeleteToRecycleBin(string fileName, bool showConfirmation)
        {

            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();

            fileop.hwnd = IntPtr.Zero;
            fileop.wFunc = FO_Func.FO_DELETE;
            // FOF_ALLOWUNDO sends the deleted file to the Recycle Bin. Prompts are suppressed only
            // when showConfirmation is false.
            if (showConfirmation)
            {
                fileop.fFlags = (ushort)FO_Func.FOF_ALLOWUNDO;
            }
            else
            {

                fileop.fFlags = (ushort)(FO_Func.FOF_NOCONFIRMATION |
                                FO_Func.FOF_ALLOWUNDO);
            }
            fileop.pFrom = fileName + '\0';


            SHFileOperation(ref fileop);
        }

        public static bool MoveFilesInFolder(string from, string to)
        {
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();

            fileop.wFunc = FO_Func.FO_MOVE;
            // No progress dialog and no prompts, including for new folders.
            fileop.fFlags = (ushort)(FO_Func.FOF_SILENT |
                             FO_Func.FOF_NOCONFIRMATION |
                             FO_Func.FOF_NOCONFIRMMKDIR);
            fileop.pFrom = from + '\0';
            fileop.pTo = to + '\0';

            return 0 == SHFileOperation(ref fileop);
        }

        /// <summary>
        /// Creates the target unless simulating, then copies this level's files and reports
        /// progress after each one. Cancel is polled after each file and after each subdirectory,
        /// and the method returns as soon as it is true. Recursion goes through XCopy, so each
        /// dstSubDir may be replaced by the instance that SafeCreateDirectory rebuilds.
        /// </summary>
        protected static void XCopyArgs(DirectoryInfo dirSrc, ref DirectoryInfo dirDst, bool overrideFiles, ProgressHandler progress, bool simulate, CancelArgs cancelArg)
        {
            if (!dirDst.Exists && !simulate)
            {
                FileUtils.SafeCreateDirectory(ref dirDst);
            }

            // File Collection
            FileInfo[] files = dirSrc.GetFiles("*.*", SearchOption.TopDirectoryOnly);

            foreach (FileInfo file in files)
            {
                try
                {
                    string destFileName = Path.Combine(dirDst.FullName, file.Name);
                    if (!simulate)
                    {
                        file.CopyTo(destFileName, overrideFiles);
                    }

                    // This still runs when simulate skips the copy, so a ProgressCounter handler
                    // can total the bytes without anything being copied.
                    progress(file.Name, file.Length);

                    if (cancelArg.Cancel)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    // A copy error is logged and rethrown, ending the whole walk.
                    throw;
                }
            }

            // Stops before descending when the file loop was cancelled.
            if (cancelArg.Cancel)
            {
                return;
            }

            // Next Sub-directory
            DirectoryInfo[] dirs = dirSrc.GetDirectories();
            foreach (DirectoryInfo subDir in dirs)
            {
                DirectoryInfo dstSubDir = new DirectoryInfo(Path.Combine(dirDst.FullName, subDir.Name));
                XCopy(subDir, ref dstSubDir, overrideFiles, progress, simulate, cancelArg);
                if (cancelArg.Cancel)
                {
                    return;
                }
            }
        }
    }
}
