/*
 * Runs as a singleton that owns a named-pipe server channel and carries out copy and burn jobs for
 * a client. Pipe requests reach OnRequest, which passes them to the handlers attached to Request
 * and returns their reply. FileCopyAsync marks the application busy and starts a worker thread.
 * That thread copies the command's paths through a shell copy dialog into a temporary folder,
 * moves them into the shell burn folder and reports the outcome through CopyDone. BurnCDRomAsync
 * starts a thread that asks the ICDBurn COM object to burn, then clears the burning and busy
 * flags. The busy state itself is held by the QueryBuzy and SwitchBuzy handlers, not by this
 * class.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AppModule.InterProcessComm;
using FileCopier.BurnMedia;
using FileCopier.Data;
using FileCopier.Data.Requests;
using FileCopier.Interfaces;
using FileCopier.Patern;
using FileCopier.Server;
using FileCopier.Utils;
using IconLib;

#endregion

namespace FileCopier.Controller
{
    /// <summary>
    /// Singleton agent which is responsible to handle CD buring.
    /// It is controlled by the FileCopier client.
    /// </summary>
    public class ApplicationController : SingletonPatern<ApplicationController>,
        AppModule.InterProcessComm.IChannelManager,
        ILogController
    {
        #region TESTS

        /// <summary>
        /// Shell special-folder id passed to SHGetSpecialFolderPath in the constructor; the folder
        /// it names becomes BurnFolderPath, which copied files are moved into.
        /// </summary>
        public static readonly int CSIDL_CDBURN_AREA = 59;

        /// <summary>
        /// Win32 call that writes the folder path into the supplied StringBuilder and returns false
        /// on failure; with create set to false, a missing folder is not made.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwnd, [Out] StringBuilder path, int sid, bool create);

        #endregion

        /// <summary>
        /// Combined with the name FileCopier to identify the single running instance.
        /// </summary>
        private static readonly Guid guid = new Guid("{0C056196-DA81-4aa5-8344-F78A0F5538CC}");
        /// <summary>
        /// Guards the IsBuzy accessors and the test-then-set in FileCopyAsync. Monitor locks are
        /// re-entrant, so the accessors can take this lock again while FileCopyAsync already holds
        /// it without blocking.
        /// </summary>
        private static object buzyLocker = new Object();
        #region Events' locker
        /// <summary>
        /// Each Fire method locks its own object, so handlers of one event run one call at a time,
        /// while different events can still fire at once from different threads.
        /// </summary>
        private static object ProgressLocker = new Object();
        private static object RefreshStatusLocker = new Object();
        private static object FireCopyDoneLocker = new Object();
        private static object FileCopyLocker = new Object();
        /// <summary>
        /// BurningLocker only guards reads and writes of the burning flag; burnLocker below is held
        /// for a whole burn attempt.
        /// </summary>
        private static object BurningLocker = new Object();
        private static object burnLocker = new Object();
        #endregion
        /// <summary>
        /// Created on first access of ChannelManager, which also subscribes OnRequest to it.
        /// </summary>
        private Server.PipeManager pipeManager = null;
        private RequestHandler eventRequest = null;
        private EventHandler<IsBuzyEventArgs> eventQueryBuzy = null;
        private EventHandler<IsBuzyEventArgs> eventSwitchBuzy = null;
        private EventHandler<StatusEventArg> eventRefreshStatus = null;
        private EventHandler<FileCopyStatusEventArg> eventCopyDone = null;
        private FileCopier.Utils.ProgressHandler progressHandler = null;
        /// <summary>
        /// Set only when the shell lookup succeeds. Otherwise it stays null, so the first Directory
        /// call in the copy worker throws, and that worker reports CopyFails.
        /// </summary>
        private readonly string BurnFolderPath;

        public ApplicationController()
            : base()
        {
            // Lets copy routines that receive cancelArgs poll the Cancel property. Field
            // initializers run before this body, so cancelArgs already exists here.
            this.cancelArgs.FetchCancel += OnFetchCancel;
            // Capacity 260 gives the API a MAX_PATH-sized buffer to write into.
            StringBuilder pathFolder = new StringBuilder(260);

            if (ApplicationController.SHGetSpecialFolderPath(IntPtr.Zero, pathFolder,
                ApplicationController.CSIDL_CDBURN_AREA, false))
            {
                this.BurnFolderPath = pathFolder.ToString();
            }
        }

        private bool cancel = false;

        private FileCopier.Utils.CancelArgs cancelArgs = new FileCopier.Utils.CancelArgs();

        private bool OnFetchCancel()
        {
            return Cancel;
        }

        #region Fields
        #region SingleInstance
        /// <summary>
        /// Allow only one instance of the application.
        /// </summary>
        private SingleInstance singleInstance = new SingleInstance("FileCopier", guid);
        /// <summary>
        /// SingleInstance anonymous pipe identification.
        /// </summary>
        public readonly string PipeName = "FileCopierPipe";
        #endregion
        #endregion
        #region Properties
        #region SingleInstance
        /// <summary>
        /// Property SingleInstance
        /// It returns a reference to the singleInstance field.
        /// </summary>
        public SingleInstance SingleInstance
        {
            get { return singleInstance; }
        }
        #endregion
        #region IChannelManager Implementation
        /// <summary>
        /// Gets server side of communication channel.
        /// </summary>
        public AppModule.InterProcessComm.IChannelManager ChannelManager
        {
            get
            {
                // Builds the pipe manager on first use and attaches OnRequest to its Request event
                // inside the same branch. The handler is therefore added once, and later calls
                // return the same instance.
                if (pipeManager == null)
                {
                    if (pipeManager == null)
                    {
                        pipeManager = new Server.PipeManager(PipeName);
                    }
                    RegisterPipeManagerRequest(PipeName, new RequestHandler(OnRequest));
                }
                return pipeManager;
            }
        }
        /// <summary>
        /// Gets client side of communication channel. 
        /// </summary>
        public AppModule.InterProcessComm.IInterProcessConnection ClientConnection
        {
            get
            {
                AppModule.NamedPipes.ClientPipeConnection clientPipeConnection;
                // Each read builds a new client connection to the pipe on the local machine, which
                // is what the server name "." means.
                clientPipeConnection = new AppModule.NamedPipes.ClientPipeConnection(PipeName, ".");
                return clientPipeConnection;
            }
        }
        #endregion
        #endregion
        #region Events
        #region IChannelManager Events Implementation
        /// <summary>
        /// Defines the event handler for event Request.
        /// </summary>
        public event RequestHandler Request
        {
            // Synchronized on an instance accessor locks the whole object, so concurrent subscribe
            // and unsubscribe calls do not lose updates to the delegate field. The other custom
            // events below use the same pattern.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventRequest += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventRequest -= value;
            }
        }

        private void RegisterPipeManagerRequest(string PipeName, RequestHandler requestHandler)
        {
            pipeManager.Request += requestHandler;
        }

        /// <summary>
        /// Returns an empty string when no handler is attached. With several handlers, all of them
        /// run and the reply is the value returned by the last one, as for any multicast delegate
        /// with a return value.
        /// </summary>
        protected string OnRequest(string request)
        {
            string response = string.Empty;
            if (eventRequest != null)
            {
                response = eventRequest(request);
            }
            return response;
        }
        #endregion
        #region Local Event Support

        #region AppliBuzy
        public event EventHandler<IsBuzyEventArgs> QueryBuzy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventQueryBuzy += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventQueryBuzy -= value;
            }
        }
        
        public event EventHandler<IsBuzyEventArgs> SwitchBuzy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventSwitchBuzy += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventSwitchBuzy -= value;
            }
        }

        public bool IsBuzy
        {
            get
            {
                // Starts as true so that any failure answers busy. With no QueryBuzy handler the
                // delegate is null, so the call throws NullReferenceException and the catch
                // reports busy. FileCopyAsync then refuses every request until a handler is
                // attached.
                bool isBuzy = true;
                lock (buzyLocker)
                {
                    try
                    {
                        IsBuzyEventArgs e = new IsBuzyEventArgs();
                        eventQueryBuzy(this, e);
                        // The handlers answer by setting e.State.IsBuzzy, and the value they leave
                        // there is the result.
                        isBuzy = e.State.IsBuzzy;
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        isBuzy = true;
                    }
                }
                return isBuzy;
            }
            set
            {
                // Without a SwitchBuzy handler, the null delegate throws and the empty catch
                // swallows it, so the assignment has no effect. Exceptions from handlers are
                // swallowed the same way.
                lock (buzyLocker)
                {
                    try
                    {
                        IsBuzyEventArgs e = new IsBuzyEventArgs();
                        e.State.IsBuzzy = value;
                        eventSwitchBuzy(this, e);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        #region ProgressEvent
        public event EventHandler<StatusEventArg> RefreshStatus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventRefreshStatus += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventRefreshStatus -= value;
            }
        }
        #endregion

        #region FileCopyCompleteEvent
        public event EventHandler<FileCopyStatusEventArg> CopyDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventCopyDone += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventCopyDone -= value;
            }
        }
        #endregion
        #endregion
        #endregion
        #region Public Methods
        #region IChannelManager Implementation
        /// <summary>
        /// Handle a request.
        /// </summary>
		/// <param name="request">Xml request.</param>
        /// <returns>Xml response as a string.</returns>
        public string HandleRequest(string request)
        {
            return ChannelManager.HandleRequest(request);
        }
        /// <summary>
        /// Initialize the start of client/service communications channels.
        /// </summary>
        public void Initialize()
        {
            ChannelManager.Initialize();
        }
        /// <summary>
        /// Starts an exit service event (blocking) waiting for a client request to be processed.
        /// A request can be setting the thread as a background thread and return.
        /// </summary>
        public bool Listen
        {
            set
            {
                ChannelManager.Listen = value;
            }
            get
            {
                return ChannelManager.Listen;
            }
        }
        /// <summary>
        /// Frees the resources associated with the ServerChannel.
        /// </summary>
        /// <param name="param"></param>
        public void RemoveServerChannel(Object param)
        {
            ChannelManager.RemoveServerChannel(param);
        }
        /// <summary>
        /// Stops service communications channels.
        /// </summary>
        public void Stop()
        {
            ChannelManager.Stop();
        }
        /// <summary>
        /// Wakeup the exit service event processing.
        /// </summary>
        public void WakeUp()
        {
            ChannelManager.WakeUp();
        }
        #endregion

        public void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private StringBuilder activityRef = new StringBuilder();
        private StringBuilder activity = new StringBuilder();

        public StringBuilder ActivityRef
        {
            get { return activityRef; }            
        }
        public StringBuilder Activity
        {
            get { return activity; }
        }
        #endregion

        #region Progress Support
        public event FileCopier.Utils.ProgressHandler CopyProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                progressHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                progressHandler -= value;
            }

        }

        private void FireOnProgress(string message, double progress)
        {
            lock (ProgressLocker)
            {
                // Clamps the value into the range 0 to 1 before handlers see it: 1.3 becomes 1 and
                // -0.2 becomes 0.
                progress = Math.Max(0, progress);
                progress = Math.Min(1, progress);

                if (this.progressHandler != null)
                {
                    // Handler exceptions are swallowed so that a failing subscriber cannot abort
                    // the copy thread that raised the progress.
                    try
                    {
                        this.progressHandler(message, progress);
                    }
                    catch
                    {
                        // ignore any
                    }
                }
            }
        }

        private void FireRefreshStatus(string status)
        {
            lock (RefreshStatusLocker)
            {
                if (this.eventRefreshStatus != null)
                {
                    try
                    {
                        this.eventRefreshStatus(this, new StatusEventArg(status));
                    }
                    catch
                    {
                        // ignore any exception 
                    }
                }
            }
        }
        private void FireCopyDone(FileCopyStatus status)
        {
            lock (FireCopyDoneLocker)
            {
                if (this.eventCopyDone != null)
                {
                    try
                    {
                        // Runs on the thread that finished the job, which for copies is the
                        // background worker. Subscribers that touch WinForms controls have to
                        // marshal back to the UI thread.
                        this.eventCopyDone(this, new FileCopyStatusEventArg(status));
                    }
                    catch
                    {
                        // ignore any exception 
                    }
                }
            }
        }

        public bool FileCopyAsync(FileCopierCommand FileCopierCommand)
        {
            // Checking and then setting busy happen under one lock, so of two requests arriving
            // together only one passes this test.
            lock (buzyLocker)
            {
                if (this.IsBuzy) return false;

                this.IsBuzy = true;
            }
            // Reset runs only after the busy flag has been claimed, so a rejected request leaves
            // the CD controller state alone.
            CDControler.Singleton.Reset();
            // The job runs on a background, lowest-priority thread that does not keep the process
            // alive on its own. A true result only means the job started; its outcome arrives
            // later through CopyDone.
            ParameterizedThreadStart threadStart = new ParameterizedThreadStart(FileCopyThreadEntry);
            Thread thread = new Thread(threadStart);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start(FileCopierCommand);
            return true;
        }

        /// <summary>
        /// Counts as empty when there are no subdirectories and either no files or exactly one file
        /// named desktop.ini. The name check is case-sensitive, so a folder holding only
        /// Desktop.ini returns false, and so does one holding desktop.ini plus a.txt.
        /// </summary>
        private static bool IsDirectoryReady(string path)
        {
            if (Directory.GetDirectories(path).Length > 0) return false;
            string [] files = Directory.GetFiles(path);
            if (files.Length == 0) return true;
            if (files.Length == 1 &&
                Path.GetFileName(files[0]) == "desktop.ini") return true;
            return false;
        }

        /// <summary>
        /// Worker started by FileCopyAsync. It makes sure the burn folder is empty, asking the user
        /// before clearing it, then runs the dialog copy. It raises CopyDone with DestNotEmpty,
        /// CopyOk or CopyFails.
        /// </summary>
        private void FileCopyThreadEntry(object state)
        {
            try
            {
                if (!IsDirectoryReady(this.BurnFolderPath))
                {
                    // The dialog is shown from this worker thread with no owner window. Any answer
                    // other than Yes ends the job with DestNotEmpty and copies nothing.
                    DialogResult result = MessageBox.Show(
                        "You have files waiting to be burned to disc.\r\n\r\nAre you sure you want to replace these temporary files that haven't been burned to disc?",
                        "Confirm Replace",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
                    switch (result)
                    {
                        case DialogResult.Yes:
                            // Sends the pending files to the Recycle Bin. The folder is created
                            // again if that call removed it, so the later move has a target.
                            FileUtils.DeleteToRecycleBin(this.BurnFolderPath, false);
                            if (!Directory.Exists(this.BurnFolderPath))
                            {
                                Directory.CreateDirectory(this.BurnFolderPath);
                            }
                            break;

                        default:
                            FireCopyDone(FileCopyStatus.DestNotEmpty);
                            return;
                    }
                }

                Console.Error.WriteLine("FileCopyThreadEntry");
                // A true result from the dialog copy maps to CopyOk and false maps to CopyFails.
                // Exceptions thrown on the way are caught below and also end as CopyFails.
                FireCopyDone(this.FileCopyWinDlg(state as FileCopierCommand, this.progressHandler) ?
                    FileCopyStatus.CopyOk : FileCopyStatus.CopyFails);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                FireCopyDone(FileCopyStatus.CopyFails);
            }
        }

        /// <summary>
        /// Builds a name under the user's temp folder from the user name plus a random file name,
        /// retrying while that name already exists. The counter is checked after the loop, and the
        /// method returns null when it has reached zero. The folder itself is not created here.
        /// </summary>
        private static string GetTempUniqueFolder()
        {
            string path = Path.GetTempPath();
            string dir = "";
            int tries = 10;
            do
            {
                String tempDir = Environment.UserName + Path.GetRandomFileName();
                dir = Path.Combine(path, tempDir);
                tries--;
            } while (Directory.Exists(dir) && tries > 0);
            if (tries != 0) return dir;
            return null;
        }

        /// <summary>
        /// Appends one source and its matching destination, each ended by a NUL character, so the
        /// two lists stay parallel entry by entry. The destination is made relative and joined
        /// under rootPath: with rootPath T and dstPath /docs/my file.txt it becomes
        /// T\docs\my_file.txt.
        /// </summary>
        private static void AddNextPath(string rootPath, string srcPath, string dstPath, ref StringBuilder src, ref StringBuilder dst)
        {
            src.Append(srcPath + '\0');
            string relativePath = ApplicationController.MakePathSafe(RelativePath(dstPath));
            string path = Path.Combine(rootPath, relativePath);
            dst.Append(path + '\0');
        }

        /// <summary>
        /// A file source adds one pair. A directory source adds every file beneath it, keeping each
        /// file's path below the source under the destination: source C:\a, destination /x and file
        /// C:\a\b\c.txt give T\x\b\c.txt. Sources that are neither an existing file nor an existing
        /// directory add nothing.
        /// </summary>
        private static void GetPathLists(CopyPathCollection CopyPathes, string path, ref StringBuilder src, ref StringBuilder dst)
        {
            foreach (CopyPath copyPath in CopyPathes)
            {
                if (File.Exists(copyPath.Source))
                {
                    AddNextPath(path, copyPath.Source, copyPath.Destination, ref src, ref dst);
                }
                else if (Directory.Exists(copyPath.Source))
                {
                    // copy the source directory
                    foreach (string srcPath in Directory.GetFiles(copyPath.Source, "*", SearchOption.AllDirectories))
                    {
                        string destDir = ApplicationController.MakePathSafe(RelativePath(copyPath.Destination));
                        AddNextPath(Path.Combine(path, destDir), srcPath, srcPath.Replace(copyPath.Source, string.Empty), ref src, ref dst);
                    }
                }
            }
        }

        /// <summary>
        /// Copies through the shell dialog into a fresh temporary folder, then moves what lands
        /// there (pattern *.*) into the burn folder. Returns true only if both steps report
        /// success. A null command is replaced by an empty one, and FileCopyLocker keeps two copies
        /// from using the temp and burn folders at once.
        /// </summary>
        private bool FileCopyWinDlg(FileCopierCommand FileCopierCommand, FileCopier.Utils.ProgressHandler progress)
        {
            FileCopierCommand = FileCopierCommand ?? new FileCopierCommand();
            bool result = false;
            lock (FileCopyLocker)
            {
                string path = GetTempUniqueFolder();
                try
                {
                    const int MY_MAX_PATH = 260;
                    // This is only an initial capacity of 260 characters per requested path; the
                    // builders still grow as directory sources expand into many files.
                    int n = MY_MAX_PATH * FileCopierCommand.CopyPathes.Count;
                    StringBuilder src = new StringBuilder(n);
                    StringBuilder dst = new StringBuilder(n);
                    GetPathLists(FileCopierCommand.CopyPathes, path, ref src, ref dst);

                    if(FileUtils.CopyFileWithDialog(src.ToString(), dst.ToString()))
                    {
                        //Copy may be aborted
                        if (FileUtils.MoveFilesInFolder(Path.Combine(path, "*.*"), this.BurnFolderPath))
                        {
                            result = true;
                        }
                    }
                }
                finally
                {
                    // Runs whether the copy succeeded, failed or threw, deleting the temporary
                    // folder and anything left in it.
                    Directory.Delete(path, true);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies in two passes through ProcessCopy. A simulated pass feeds ProgressCounter, then
        /// the real pass reports progress scaled by that count through ProgressNormalizer. Unlike
        /// FileCopyWinDlg, it raises CopyDone itself, with CopyOk or CopyFails.
        /// </summary>
        private bool FileCopy(FileCopierCommand FileCopierCommand, FileCopier.Utils.ProgressHandler progress)
        {
            FileCopierCommand = FileCopierCommand ?? new FileCopierCommand();
            bool result = false;
            lock (FileCopyLocker)
            {
                try
                {
                    // Clears any earlier cancel request; assigning false does not touch the CD
                    // controller.
                    Cancel = false;
                    FireRefreshStatus("Preparing Data ...");
                    ReCreateTempDirectory();
                    FileCopier.Utils.ProgressCounter progressCounter = new FileCopier.Utils.ProgressCounter();
                    ProcessCopy(FileCopierCommand, progressCounter.OnProgress, true, cancelArgs, TempPath);
                    FileCopier.Utils.ProgressNormalizer progressNormalizer = new FileCopier.Utils.ProgressNormalizer(progressCounter.Count, progress);
                    result = ProcessCopy(FileCopierCommand, progressNormalizer.OnProgress, cancelArgs, TempPath);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    result = false;
                }
               
                FileCopyStatus status = result ? FileCopyStatus.CopyOk : FileCopyStatus.CopyFails;
                FireCopyDone(status);
            }
            return result;
        }

        private static void CleanDirectory(string path, string rootPath)
        {
            foreach (string file in path.Split(new char[] { '\0' }))
            {
                if (File.Exists(file)) { File.Delete(file); continue; }
                foreach (string dir in Directory.GetFiles(path))
                {
                    File.Delete(dir);
                }
            }
        }

        private readonly string TempPath = @"C:\CDRom";
        /// <summary>
        /// Leaves TempPath as an empty folder. If the recursive delete fails, read-only attributes
        /// are cleared on every file, those files are deleted and the delete is retried. A second
        /// failure propagates to the caller.
        /// </summary>
        private void ReCreateTempDirectory()
        {
            if (Directory.Exists(TempPath))
            {
                try { Directory.Delete(TempPath, true); }
                catch
                {
                    string[] files = Directory.GetFiles(TempPath, "*.*", SearchOption.AllDirectories);
                    foreach (string fileName in files)
                    {
                        FileInfo fi = new FileInfo(fileName);
                        // Clear the read-only attribute of the file
                        fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;
                        fi.Delete();
                    }
                    Directory.Delete(TempPath, true);
                }
            }
            Directory.CreateDirectory(TempPath);
        }

        private bool ProcessCopy(FileCopierCommand copyCommand, FileCopier.Utils.ProgressHandler progress, FileCopier.Utils.CancelArgs cancelArg, string TempPath)
        {
            return ProcessCopy(copyCommand, progress, false, cancelArg, TempPath);
        }

        /// <summary>
        /// Copies each entry in order and stops at the first one that returns false; an empty list
        /// returns true.
        /// </summary>
        private bool ProcessCopy(FileCopierCommand copyCommand, FileCopier.Utils.ProgressHandler progress, bool simulate, FileCopier.Utils.CancelArgs cancelArgs, string TempPath)
        {
            bool result = true;
            foreach (CopyPath copyPath in copyCommand.CopyPathes)
            {
                result = ProcessCopy(copyPath, progress, simulate, cancelArgs, TempPath);
                if (result == false) break;
            }
            return result;
        }

        /// <summary>
        /// The destination is made relative by trimming leading slashes, backslashes and quotes,
        /// spaces become underscores, and it is placed under TempPath. A directory source goes
        /// through XCopy, which receives simulate. A file source is copied, overwriting any
        /// existing file, only when not simulating, so in a simulated pass it adds no progress and
        /// returns true.
        /// </summary>
        private static bool ProcessCopy(CopyPath copyPath, FileCopier.Utils.ProgressHandler progress, bool simulate, FileCopier.Utils.CancelArgs cancelArgs, string TempPath)
        {
            bool result = true;
            Console.Error.WriteLine("{0} -> {1}", copyPath.Source, copyPath.Destination);
            string srcPath = copyPath.Source;
            DirectoryInfo srcDI = new DirectoryInfo(srcPath);
            string dstPath = copyPath.Destination.TrimStart("/\\'".ToCharArray()).Replace(" ", "_");
            dstPath = Path.Combine(TempPath, dstPath);

            if (srcDI.Exists)
            {
                DirectoryInfo destDI = new DirectoryInfo(dstPath);
                result = FileUtils.XCopy(srcDI, ref destDI, true, progress, simulate, cancelArgs);
            }
            else if (!simulate)
            {
                // Anything that is not an existing directory is treated as a file, so a missing
                // source makes CopyTo throw FileNotFoundException.
                FileInfo source = new FileInfo(copyPath.Source);
                FileInfo dest = new FileInfo(dstPath);
                FileUtils.SafeCreateDirectory(ref dest);
                source.CopyTo(dest.FullName, true);
            }
            return result;
        }

        private bool burning = false;
        /// <summary>
        /// Reads and writes of the flag take BurningLocker; the initial true in the getter is
        /// always overwritten.
        /// </summary>
        public bool Burning
        {
            get
            {
                bool result = true;
                lock (BurningLocker)
                {
                    result = this.burning;
                }
                return result;
            }
            set
            {
                lock (BurningLocker)
                {
                    this.burning = value;
                }
            }
        }

        /// <summary>
        /// Returns at once; the burn result is only logged by the thread and is not reported to the
        /// caller.
        /// </summary>
        public void BurnCDRomAsync()
        {
            ThreadStart threadStart = new ThreadStart(this.BurnCDRomThreadEntry);
            Thread thread = new Thread(threadStart);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
            thread.Start();
        }

        private void BurnCDRomThreadEntry()
        {
            // Quick exit when a burn is already running; BurnCDRomViaICDBurn repeats the check
            // under its lock.
            if (this.Burning) return;
            try
            {
                Console.Error.WriteLine("BurnCDRomThreadEntry");
                this.BurnCDRomViaICDBurn();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Creates the COM object registered under this CLSID and casts it to ICDBurn. It returns
        /// null only if no type comes back for the CLSID. Creation or the cast can throw instead,
        /// and BurnCDRomViaICDBurn catches that.
        /// </summary>
        public static ICDBurn GetICDBurn()
        {
            Guid clsid = new Guid("{fbeb8a05-beee-4442-804e-409d6c4515e9}");
            Type dvdType = Type.GetTypeFromCLSID(clsid);
            if (dvdType == null) return null;
            return (ICDBurn)Activator.CreateInstance(dvdType);
        }

        private static bool DirectBurn()
        {
            ICDBurn myCDBurn = ApplicationController.GetICDBurn();
            if (myCDBurn == null) return false;
            bool hasDrive = false;
            // The shell fills in hasDrive to say whether a recordable drive exists; without one no
            // burn is started and the method returns false.
            myCDBurn.HasRecordableDrive(ref hasDrive);

            if (hasDrive==false)
              return false;
 
            //if hasDrive is true then there is a recordable drive

            myCDBurn.Burn(IntPtr.Zero);
            // No owner window is passed to Burn, and true means only that Burn returned without
            // throwing.
            return true;
        }


        /// <summary>
        /// The Burning test is made once before taking burnLocker and once inside it, so two
        /// threads cannot both start a burn. Whatever DirectBurn returns or throws, Burning and
        /// IsBuzy are cleared afterwards, which ends the busy period that a copy request began.
        /// </summary>
        private bool BurnCDRomViaICDBurn()
        {
            bool ok = false;
            if (this.Burning) return ok;
            lock (burnLocker)
            {
                if (this.Burning) return ok;
                try
                {
                    this.Burning = true;
                    ok = DirectBurn();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    ok = false;
                }
                this.Burning = false;
                this.IsBuzy = false;
            }
            return ok;
        }

        /// <summary>
        /// Older path that burns TempPath through CDControler: it adds the folder as root, builds
        /// the file system, then calls DoBurn, each step only when the previous one returned true.
        /// </summary>
        [Obsolete]
        private bool BurnCDRom()
        {
            bool ok = false;
            if (this.Burning) return ok;
            lock (burnLocker)
            {
                if (this.Burning) return ok;
                try
                {
                    ok = true;
                    CDControler theCDControler = CDControler.Singleton;
                    this.Burning = true;
                    if (!ok) this.Burning = false;
                    if (ok)
                    {
                        this.Burning = true;
                        ok &= theCDControler.AddRootToCDRom(new DirectoryInfo(TempPath));
                        if (ok)
                        {
                            ok &= theCDControler.InitFileSystem();
                            if (ok)
                            {
                                // here finaly
                                theCDControler.DoBurn();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    ok = false;
                }
            }
            return ok;
        }

        public bool EraseCD()
        {
            return true;
        }

        /// <summary>
        /// Trims every leading slash, backslash or single quote and turns forward slashes into
        /// backslashes: /a/b.txt becomes a\b.txt, and '\x becomes x.
        /// </summary>
        private static string RelativePath(string path)
        {
            return path.TrimStart("/\\'".ToCharArray()).Replace('/', '\\');
        }


        /// <summary>
        /// Replaces each space with an underscore: my file.txt becomes my_file.txt.
        /// </summary>
        private static string MakePathSafe(string path)
        {
            return path.Replace(" ", "_");
        }

        /// <summary>
        /// Writes Autorun.inf into destPath as UTF-16 text with open, icon and optional label
        /// entries. When IconFile is empty, the icon name is the executable path with .exe replaced
        /// by .ico; the replacement is case-sensitive, so App.EXE keeps its name. Any icon name
        /// ending in .ico is extracted from the executable into destPath. The chosen name is
        /// written back into autoRun.IconFile.
        /// </summary>
        [Obsolete]
        private static void CreateAutoRun(AutoRun autoRun, string destPath)
        {
            string executable = autoRun.IconFile;
            string executablePath = ApplicationController.MakePathSafe(RelativePath(autoRun.Executable));
            string icon = executable == string.Empty ? executablePath.Replace(".exe", ".ico") : ApplicationController.MakePathSafe(RelativePath(autoRun.IconFile));
            string execArgs = ApplicationController.MakePathSafe(RelativePath(autoRun.Arguments));
            autoRun.IconFile = icon;

            string autoRunPath = Path.Combine(destPath, ApplicationController.MakePathSafe("Autorun.inf"));
            //Extract *.ico 

            if (icon.EndsWith(".ico", StringComparison.CurrentCultureIgnoreCase))
            {
                IconExtractor.ExtractIconsToIcoFile(Path.Combine(destPath, executablePath), Path.Combine(destPath, icon));
            }

            using (Stream stream = File.Open(autoRunPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (TextWriter tw = new StreamWriter(stream, Encoding.Unicode))
                {
                    tw.WriteLine(string.Format("[autorun]"));
                    tw.WriteLine(string.Format("open={0} \"{1}\"", executablePath, execArgs));
                    tw.WriteLine(string.Format("icon={0}", icon));
                    if (string.Empty != autoRun.Label)
                    {
                        tw.WriteLine(string.Format("label={0}", autoRun.Label));
                    }
                }
            }
        }

        /// <summary>
        /// Read by OnFetchCancel for running copies. Setting true also forwards the request to
        /// CDControler.CancelBurn; setting false only clears the flag.
        /// </summary>
        public bool Cancel
        {
            get { return this.cancel; }
            set
            {
                this.cancel = value;
                if (this.cancel)
                {
                    CDControler.Singleton.CancelBurn(this.cancel);
                }
            }
        }

        /// <summary>
        /// Raises the cancel flag and, if the busy handlers report busy, asks them to switch to
        /// idle.
        /// </summary>
        public void CancelBurn()
        {
            this.Cancel = true;
            if (this.IsBuzy) this.IsBuzy = false;
        }
        #endregion
    }
}
