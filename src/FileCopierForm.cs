/*
 * Runs as a tray-resident window that reports on a copy-then-burn job driven by two singleton
 * controllers. The constructor subscribes to events from both controllers. Each event first
 * reaches an OnSafe wrapper, which uses Invoke to move the call onto the UI thread when needed.
 * The matching handler then updates the status label, the progress bar, the cancel button and the
 * check box that holds the busy flag. A successful copy starts the burn, and a burn outcome ends
 * it. The tray icon toggles the window, and a user close only hides the window unless Quit has set
 * the exiting flag.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using FileCopier.Controller;
using FileCopier.Utils;
using FileCopier.Patern;
using FileCopier.BurnMedia;

namespace FileCopier
{
	public class FileCopierForm : Form
	{
		private IContainer components;
		private NotifyIcon FileCopierNotyfier;
        private ContextMenuStrip NotifyMenu;
        private ToolStripMenuItem NotifyMenuShowHide;
        private ToolStripMenuItem NotifyMenuQuit;

		private string QuickBurnVersion
		{
			get
			{
			   	// An empty status means the text has not been built yet, so the version lookup
			   	// runs once.
			   	if (string.Empty == status)
			   	{
			    	string version = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location).FileVersion;
			   		status = string.Format("{0} v{1}", this.FileCopierNotyfier.Text, version);
			   	}
			   	return status;
			}
		}

		/// <summary>
		/// Set only by OnQuit; OnClosing reads it to tell a real quit from the user closing the
		/// window.
		/// </summary>
		private bool exiting = false;
		/// <summary>
		/// Its checked state is the form's busy flag: OnQueryBuzy reports it to the controller, and
		/// OnSwitchBuzy and OnCopyCommonChanges set it.
		/// </summary>
		private CheckBox cbBuzzy;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripProgressBar toolStripProgressBar1;
		private Button btnCancel;
		private Timer burnTimer;
		/// <summary>
		/// Cache for QuickBurnVersion; BurnFinished has a parameter of the same name, which hides
		/// this field inside that method.
		/// </summary>
		private string status = string.Empty;
		
		public FileCopierForm()
		{
			InitializeComponent();

			// Controller events can be raised off the UI thread, so every subscription goes
			// through an OnSafe wrapper rather than straight to a control-updating handler.
			SingletonPatern<ApplicationController>.Singleton.RefreshStatus += this.OnSafeRefreshStatus;
			SingletonPatern<ApplicationController>.Singleton.SwitchBuzy += this.OnSafeSwitchBuzy;
			SingletonPatern<ApplicationController>.Singleton.QueryBuzy += this.OnSafeQueryBuzy;
			SingletonPatern<ApplicationController>.Singleton.CopyProgress += this.OnSafeCopyProgress;
			SingletonPatern<ApplicationController>.Singleton.CopyDone += this.OnSafeCopyDone;

			SingletonPatern<CDControler>.Singleton.BurnError += OnSafeBurnError;			
			SingletonPatern<CDControler>.Singleton.BurnCanceled += OnSafeBurnCanceled;			
			SingletonPatern<CDControler>.Singleton.BurnCompleted += OnSafeBurnCompleted;			
			SingletonPatern<CDControler>.Singleton.BurnProgress += OnSafeBurnProgress;		
			
			// Has to follow InitializeComponent, because QuickBurnVersion reads the tray text that
			// the resources load there.
			this.FileCopierNotyfier.Text = QuickBurnVersion;
		}

		/// <summary>
		/// Invoke is synchronous, so the thread that raised the event waits until the UI handler
		/// has finished.
		/// </summary>
		void OnSafeBurnProgress (string message, double progress)
		{
			ProgressHandler method = new ProgressHandler(OnBurnProgress);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { message, progress });
			else 
				method( message, progress );
		}
		
		void OnBurnProgress (string message, double progress)
		{
			// Progress is a fraction: 0.42 sets the bar to 42. At 1 or more the bar is hidden and
			// Value is left untouched.
			bool fin = progress >= 1;
			this.toolStripStatusLabel1.Text = message;
			this.toolStripProgressBar1.Visible = !(fin);
			if( this.toolStripProgressBar1.Visible )
			{
				this.toolStripProgressBar1.Value = (int)(progress * 100);
			}
		}		

		void OnSafeBurnCompleted(object sender, EventArgs e)
		{
			EventHandler method = new EventHandler(OnBurnCompleted);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}

		void OnSafeBurnCanceled(object sender, EventArgs e)
		{
			EventHandler method = new EventHandler(OnBurnCanceled);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}

		void OnSafeBurnError(object sender, EventArgs e)
		{
			EventHandler method = new EventHandler(OnBurnError);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}
		
		void OnBurnCompleted(object sender, EventArgs e)
		{
			BurnFinished( "Burn Completed" );
		}

		void OnBurnCanceled(object sender, EventArgs e)
		{
			BurnFinished( "Burn Canceled" );
		}

		void OnBurnError(object sender, EventArgs e)
		{
			BurnFinished( "Burn Error" );
		}
		
		/// <summary>
		/// Shared ending for completed, canceled and failed burns; it hides the cancel button but
		/// leaves the busy box and progress bar as they are.
		/// </summary>
		void BurnFinished( string status )
		{
			this.btnCancel.Enabled = false;
			this.btnCancel.Visible = false;
			this.toolStripStatusLabel1.Text = status;
		}
		
		void OnSafeCopyDone(object sender, FileCopyStatusEventArg e)
		{
			EventHandler<FileCopyStatusEventArg> method = new EventHandler<FileCopyStatusEventArg>(OnCopyDone);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}
		
		/// <summary>
		/// Any failure while loading the strings or showing the balloon is only written to stderr,
		/// so copy-done handling still finishes; the balloon is asked to show for 1000 ms.
		/// </summary>
		private void ShowNotEmptyFolderErrorToolTip()
		{
			try {
				ResourceManager res = new ResourceManager("FileCopier.strings", this.GetType().Assembly);
				this.FileCopierNotyfier.BalloonTipText = res.GetString( "NotEmptyFolderErrorText" );
				this.FileCopierNotyfier.BalloonTipIcon = ToolTipIcon.Error;
				this.FileCopierNotyfier.BalloonTipTitle = res.GetString( "NotEmptyFolderErrorTitle" );
				this.FileCopierNotyfier.ShowBalloonTip(1000);
			} catch (Exception err) {
				Console.Error.WriteLine( err.Message );
			}
		}
		
		/// <summary>
		/// With val true the form looks busy (cancel button and bar shown, box checked); with false
		/// it returns to idle. The status goes straight to OnRefreshStatus because this already
		/// runs on the UI thread.
		/// </summary>
		void OnCopyCommonChanges( string status, bool val )
		{
			this.btnCancel.Enabled = this.btnCancel.Visible = this.toolStripProgressBar1.Visible = val;
			this.cbBuzzy.Checked = val;
			this.OnRefreshStatus( this, new StatusEventArg( status ) );
		}
		
		/// <summary>
		/// CopyOk keeps the form busy and asks the controller to start the burn. CopyFails and
		/// DestNotEmpty return it to Ready, and DestNotEmpty also shows the balloon. Any other
		/// status changes nothing.
		/// </summary>
		void OnCopyDone(object sender, FileCopyStatusEventArg e)
		{
			switch (e.Status) {
				case FileCopier.Data.Requests.FileCopyStatus.CopyOk :
					this.OnCopyCommonChanges( "Please insert empty disk to continue", true );
					SingletonPatern<ApplicationController>.Singleton.BurnCDRomAsync();
					break;
				case FileCopier.Data.Requests.FileCopyStatus.CopyFails :
					this.OnCopyCommonChanges( "Ready", false );
					break;
				case FileCopier.Data.Requests.FileCopyStatus.DestNotEmpty :
					this.OnCopyCommonChanges( "Ready", false );
					ShowNotEmptyFolderErrorToolTip();
					break;
			}
		}
		
		void OnSafeRefreshStatus(object sender, StatusEventArg e)
		{
			EventHandler<StatusEventArg> method = new EventHandler<StatusEventArg>(this.OnRefreshStatus);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}
		
		void OnRefreshStatus(object sender, StatusEventArg e)
		{
			this.toolStripStatusLabel1.Text = e.Status;
		}

		void OnSafeSwitchBuzy(object sender, IsBuzyEventArgs e)
		{
			EventHandler<IsBuzyEventArgs> method = new EventHandler<IsBuzyEventArgs>(this.OnSwitchBuzy);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}
		
		/// <summary>
		/// The busy flag drives the cancel button and the progress bar together; going idle also
		/// stops burnTimer.
		/// </summary>
		void OnSwitchBuzy(object sender, IsBuzyEventArgs e)
		{
			this.cbBuzzy.Checked = e.State.IsBuzzy;
			if (!e.State.IsBuzzy) {
				burnTimer.Enabled = false;
			}
			this.btnCancel.Enabled = e.State.IsBuzzy;
			this.btnCancel.Visible = this.btnCancel.Enabled;
			this.toolStripProgressBar1.Visible = this.btnCancel.Visible;
		}
				
		void OnSafeQueryBuzy(object sender, IsBuzyEventArgs e)
		{
			EventHandler<IsBuzyEventArgs> method = new EventHandler<IsBuzyEventArgs>(this.OnQueryBuzy);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { sender, e });
			else 
				method( sender, e );
		}
		
		/// <summary>
		/// The answer is written into the shared State of the event args. Since OnSafeQueryBuzy
		/// uses a synchronous Invoke, the raiser can read the value as soon as the event returns.
		/// </summary>
		void OnQueryBuzy(object sender, IsBuzyEventArgs e)
		{
			e.State.IsBuzzy = this.cbBuzzy.Checked;
		}

		void OnSafeCopyProgress(string message, double progress)
		{
			ProgressHandler method = new ProgressHandler(OnCopyProgress);
			if (this.InvokeRequired)
				this.Invoke(method, new object [] { message, progress });
			else 
				method( message, progress );
		}
		
		void OnCopyProgress (string message, double progress)
		{
			bool fin = progress >= 1;
			this.toolStripStatusLabel1.Text = message;
			this.toolStripProgressBar1.Visible = !(fin);
			if( this.toolStripProgressBar1.Visible )
			{
				this.toolStripProgressBar1.Value = (int)(progress * 100);
			}
		}
		
		/// <summary>
		/// Only a left double-click toggles the window; Activate brings a newly shown window to the
		/// front.
		/// </summary>
		void OnClickShowHide (object sender, MouseEventArgs e)
		{
			if( MouseButtons.Left == e.Button )
			{
				ShowHide();
				if (this.Visible) Activate();
			}
		}

		void OnQuit (object sender, EventArgs e)
		{
			// Set before Exit so that OnClosing lets the resulting close go through instead of
			// cancelling it.
			exiting = true;
            System.Windows.Forms.Application.Exit();
		}

        /// <summary>
        /// True while the window is hidden, so its value flips after each Show or Hide.
        /// </summary>
        private bool NeedShow
		{
			get
			{
				return !this.Visible;
			}
		}
		
		private void ShowHide ()
		{
			// The taskbar button follows visibility, so a hidden form leaves only the tray icon.
			// Set first: the change recreates the window, which Mono maps even when hidden.
			ShowInTaskbar = NeedShow;
			if (NeedShow)
				Show();
			else
				this.Hide();
		}
		
		void OnShow (object sender, EventArgs e)
		{
			this.ShowHide();
		}

		/// <summary>
		/// A user close is cancelled and the window hidden unless Quit set exiting; closes for any
		/// other reason are never cancelled here.
		/// </summary>
		void OnClosing (object sender, FormClosingEventArgs e)
		{
			if( CloseReason.UserClosing == e.CloseReason )
			{
				e.Cancel = !exiting;
				if (this.Visible && !exiting)
					this.Hide ();
			}
			// Leaves the tray while the window system still runs: under Mono the icon's
			// finalizer fails once Application.Run has returned.
			if (!e.Cancel)
				this.FileCopierNotyfier.Visible = false;
		}
				
		/// <summary>
		/// The menu text is refreshed every time the menu opens, so it reads Show or Hide to match
		/// the current visibility.
		/// </summary>
		void OnOpening (object sender, System.ComponentModel.CancelEventArgs e)
		{
			UpdateMenuText();
		}
		
		void UpdateMenuText()
		{
			this.NotifyMenuShowHide.Text = NeedShow ? "Show" : "Hide";
		}
		
		void OnCancel(object sender, EventArgs e)
		{
			SingletonPatern<ApplicationController>.Singleton.CancelBurn();
		}
		
		void OnErase (object sender, EventArgs e)
		{
			SingletonPatern<ApplicationController>.Singleton.EraseCD();
		}

		/// <summary>
		/// Each tick asks the controller for another burn attempt, once per 1000 ms interval.
		/// </summary>
		void OnBurnTimer(object sender, EventArgs e)
		{
			SingletonPatern<ApplicationController>.Singleton.BurnCDRomAsync();
		}
		
		/// <summary>
		/// The window is visible when Shown fires, so this ShowHide hides it and removes the
		/// taskbar button, and the program starts in the tray.
		/// </summary>
		void OnShown(object sender, EventArgs e)
		{
			this.ShowHide();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose ();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Components built on the components container, namely the tray icon, its menu and the
		/// timer, are disposed through it in Dispose.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileCopierForm));
			this.FileCopierNotyfier = new System.Windows.Forms.NotifyIcon(this.components);
			this.NotifyMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.NotifyMenuShowHide = new System.Windows.Forms.ToolStripMenuItem();
			this.NotifyMenuQuit = new System.Windows.Forms.ToolStripMenuItem();
			this.cbBuzzy = new System.Windows.Forms.CheckBox();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.burnTimer = new System.Windows.Forms.Timer(this.components);
			this.NotifyMenu.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// FileCopierNotyfier
			// 
			this.FileCopierNotyfier.ContextMenuStrip = this.NotifyMenu;
			resources.ApplyResources(this.FileCopierNotyfier, "FileCopierNotyfier");
			this.FileCopierNotyfier.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnClickShowHide);
			// 
			// NotifyMenu
			// 
			this.NotifyMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.NotifyMenuShowHide,
									this.NotifyMenuQuit});
			this.NotifyMenu.Name = "contextMenuStrip1";
			this.NotifyMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.NotifyMenu.ShowImageMargin = false;
			resources.ApplyResources(this.NotifyMenu, "NotifyMenu");
			this.NotifyMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnOpening);
			// 
			// NotifyMenuShowHide
			// 
			this.NotifyMenuShowHide.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.NotifyMenuShowHide.Name = "NotifyMenuShowHide";
			resources.ApplyResources(this.NotifyMenuShowHide, "NotifyMenuShowHide");
			this.NotifyMenuShowHide.Click += new System.EventHandler(this.OnShow);
			// 
			// NotifyMenuQuit
			// 
			this.NotifyMenuQuit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.NotifyMenuQuit.Name = "NotifyMenuQuit";
			resources.ApplyResources(this.NotifyMenuQuit, "NotifyMenuQuit");
			this.NotifyMenuQuit.Click += new System.EventHandler(this.OnQuit);
			// 
			// cbBuzzy
			// 
			resources.ApplyResources(this.cbBuzzy, "cbBuzzy");
			this.cbBuzzy.Name = "cbBuzzy";
			this.cbBuzzy.UseVisualStyleBackColor = true;
			// 
			// statusStrip1
			// 
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.toolStripStatusLabel1,
									this.toolStripProgressBar1});
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.SizingGrip = false;
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
			this.toolStripStatusLabel1.Spring = true;
			// 
			// toolStripProgressBar1
			// 
			this.toolStripProgressBar1.Name = "toolStripProgressBar1";
			resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
			this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.OnCancel);
			// 
			// burnTimer
			// 
			this.burnTimer.Interval = 1000;
			this.burnTimer.Tick += new System.EventHandler(this.OnBurnTimer);
			// 
			// FileCopierForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.cbBuzzy);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FileCopierForm";
			this.ShowInTaskbar = false;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Shown += new System.EventHandler(this.OnShown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.NotifyMenu.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
