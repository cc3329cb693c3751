/*
 * Drives a burn operation through a BackgroundWorker and turns its outcome into public events. The
 * constructor wires the worker's DoWork, ProgressChanged and RunWorkerCompleted handlers.
 * OnFileSystemUpdate reports per-file progress through the worker, using one shared BurnData
 * instance. CancelBurn either requests cancellation of a running worker or, when the worker is
 * idle and the call is forced, raises BurnCanceled at once. OnBurnCompleted clears the application
 * controller's Burning and IsBuzy flags, then raises exactly one of BurnCanceled, BurnCompleted or
 * BurnError. The Canceling flag is guarded by a static lock and cleared by Reset.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using FileCopier.Controller;
using FileCopier.Patern;
using FileCopier.Utils;

namespace FileCopier.BurnMedia
{
    /// <summary>
    /// The public parameterless constructor is required by the new() constraint of SingletonPatern,
    /// so nothing prevents separate instances from being created beside the shared one.
    /// </summary>
    public class CDControler : SingletonPatern<CDControler>
    {
        #region burn data

        /// <summary>
        /// Tells receivers of a progress report which phase it belongs to; OnFileSystemUpdate uses
        /// the file-system value.
        /// </summary>
        public enum BURN_MEDIA_TASK
        {
            BURN_MEDIA_TASK_FILE_SYSTEM,
            BURN_MEDIA_TASK_WRITING,
        }

        /// <summary>
        /// Progress payload passed as the user state of ReportProgress; of its fields,
        /// OnFileSystemUpdate fills only statusMessage and task.
        /// </summary>
        public class BurnData
        {
            public string       uniqueRecorderId;
            public string       statusMessage;
            public BURN_MEDIA_TASK  task;
            public long         elapsedTime;
            public long         remainingTime;
            public long         totalTime;
            public long         startLba;
            public long         sectorCount;
            public long         lastReadLba;
            public long         lastWrittenLba;
            public long         totalSystemBuffer;
            public long         usedSystemBuffer;
            public long         freeSystemBuffer;

            public BurnData()
            {
            }
        }

        #endregion


        #region members
        /// <summary>
        /// Static, so every CDControler instance shares one lock for the Canceling flag.
        /// </summary>
        private static Object cancelingLocker = new Object();
        private static Object burnLocker = new Object();

        private string status = string.Empty;
        /// <summary>
        /// One instance is reused for every progress report, so each receiver gets the same object,
        /// which later reports overwrite.
        /// </summary>
        private BurnData burnData = new BurnData();
        private BackgroundWorker backgroundBurnWorker;
        private bool     canceling = false;
        #endregion

        #region c-tors

        public CDControler()
        {
            backgroundBurnWorker = new BackgroundWorker ();
            // Both flags must stay true: ReportProgress throws InvalidOperationException without
            // the first, and CancelAsync throws it without the second.
            backgroundBurnWorker.WorkerReportsProgress = true;
            backgroundBurnWorker.WorkerSupportsCancellation = true;
            backgroundBurnWorker.DoWork += new DoWorkEventHandler(OnBurnWork);
            backgroundBurnWorker.ProgressChanged += new ProgressChangedEventHandler(OnBurnProgressChanged);
            backgroundBurnWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBurnCompleted);
        }
        #endregion

        #region public methods

        public void Add(FileInfo file)
        {
        }

        public void Add(DirectoryInfo directory)
        {
        }
        #endregion

        #region properties

        public bool AddRootToCDRom(DirectoryInfo root)
        {
            bool res = false;
            return res;
        }

        public bool InitFileSystem()
        {
            return false;
        }

        /// <summary>
        /// Callback shaped for COM marshalling, with the sender as IDispatch and the file name as
        /// BSTR; it turns a sector count into a whole percentage and posts it through the worker.
        /// </summary>
        void OnFileSystemUpdate(
            [In, MarshalAs(UnmanagedType.IDispatch)] object sender,
            [In, MarshalAs(UnmanagedType.BStr)] string currentFile,
            [In] int copiedSectors,
            [In] int totalSectors)
                
        {
            try
            {
                int totalPercent = 0;
                // Both counts must be positive, which also keeps a zero total from being divided
                // by. Integer division truncates: 250 of 1000 sectors gives 25000 / 1000 = 25, and
                // 999 of 1000 gives 99.
                if (0 < copiedSectors && 0 < totalSectors)
                {
                    totalPercent = copiedSectors * 100 / totalSectors;
                }

                Console.Error.WriteLine("OnFileSystemUpdate...");

                // Nothing is reported for a null or empty file name, and only the file's name, not
                // its folder, goes into the message.
                if (!string.IsNullOrEmpty(currentFile))
                {
                    FileInfo fileInfo = new FileInfo(currentFile);
                    burnData.statusMessage = string.Format("Adding \"{0}\" to image...", fileInfo.Name);
                    burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_FILE_SYSTEM;
                    backgroundBurnWorker.ReportProgress(totalPercent, burnData);
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a path that FileInfo rejects, is written to the error
                // stream and goes no further.
                Console.Error.WriteLine(exc.Message);
            }
        }

        public void DoBurn()
        {
           
        }

        /// <summary>
        /// With an idle worker, force decides whether Canceling is set and BurnCanceled is still
        /// raised; without force the call does nothing. On that path a subscriber's exception from
        /// FireBurnCanceled reaches the caller, since nothing catches it.
        /// </summary>
        public void CancelBurn(bool force)
        {
            if (!backgroundBurnWorker.IsBusy)
            {
                if (force)
                {
                    Canceling = true;
                    FireBurnCanceled();
                }
                return;
            }

            // A second request made while one is already pending is ignored.
            if (backgroundBurnWorker.CancellationPending)
                return;

            // This only sets CancellationPending; the run ends later, and OnBurnCompleted reports
            // how it ended.
            backgroundBurnWorker.CancelAsync();

           
        }

        /// <summary>
        /// Reads and writes go through cancelingLocker so other threads see a complete update;
        /// Reset clears the flag.
        /// </summary>
        private bool Canceling
        {
            get
            {
                bool res = false;
                lock (cancelingLocker)
                {
                    res = canceling;
                }
                return res;
            }
            set
            {
                lock (cancelingLocker)
                {
                    canceling = value;
                }
            }
        }
        #endregion

        #region background

        void OnBurnWork(object sender, DoWorkEventArgs we)
        {

        }

        void OnBurnProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private event EventHandler burnCompleted;
        private event EventHandler burnCanceled;
        private event EventHandler burnError;
        private event ProgressHandler burnProgress;

        /// <summary>
        /// Explicit accessors forward to private delegate fields, so the Fire methods can invoke
        /// those fields directly.
        /// </summary>
        public event EventHandler BurnCompleted
        {
            add
            {
                burnCompleted += value;
            }
            remove
            {
                burnCompleted -= value;
            }
        }

        public event EventHandler BurnCanceled
        {
            add
            {
                burnCanceled += value;
            }
            remove
            {
                burnCanceled -= value;
            }
        }

        public event EventHandler BurnError
        {
            add
            {
                burnError += value;
            }
            remove
            {
                burnError -= value;
            }
        }

        public event ProgressHandler BurnProgress
        {
            add
            {
                burnProgress += value;
            }
            remove
            {
                burnProgress -= value;
            }
        }

        /// <summary>
        /// Unlike FireBurnError and FireBurnProgress, this method and FireBurnCanceled let a
        /// subscriber's exception propagate to the caller.
        /// </summary>
        private void FireBurnCompleted()
        {
            if (null == burnCompleted)
                return;

            burnCompleted(this, new EventArgs());
        }

        private void FireBurnCanceled()
        {
            if (null == burnCanceled)
                return;

            burnCanceled(this, new EventArgs());
        }

        /// <summary>
        /// A subscriber's exception is swallowed, so one failing handler skips the rest of the
        /// invocation list but does not reach the caller.
        /// </summary>
        private void FireBurnError()
        {
            if (null == burnError)
                return;

            try
            {
                burnError(this, new EventArgs());
            }
            catch
            { }
        }

        private void FireBurnProgress(string message, double percent)
        {
            if (null == burnProgress)
                return;

            try
            {
                burnProgress(message, percent);
            }
            catch
            { }
        }

        void OnBurnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The flags are cleared before any event is raised, so handlers already see the
                // application as idle.
                SingletonPatern<ApplicationController>.Singleton.Burning = false;
                SingletonPatern<ApplicationController>.Singleton.IsBuzy = false;

                // Cancellation and Error are checked before Result, because reading Result on a
                // cancelled or failed run throws; a run that set no result counts as an error.
                if (e.Cancelled)
                {
                    FireBurnCanceled();

                }
                else if (null == e.Error && 0.Equals(e.Result))
                {
                    FireBurnCompleted();
                }
                else
                {
                    FireBurnError();
                }
            }
            catch { }
        }

        void OnDataUpdate(
            [In, MarshalAs(UnmanagedType.IDispatch)] object sender,
            [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
        {

        }
        #endregion

        /// <summary>
        /// Clears the flag that a forced CancelBurn sets when the worker is idle.
        /// </summary>
        public void Reset()
        {
            Canceling = false;
        }

    }
}
