using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FileCopier.Patern
{
	/// <summary>
	/// A friendly class for restricting an application to only one instance
	/// Hint: Usage
	/// in your Main() entry point in the Program.cs file, do
	/// if (new SingleInstance("GlobalMutex", guid).IsFirstInstance)
	/// {
	/// Application.Run(new Form1() );
	/// //OR do whatever you need to do
	/// } 
	/// </summary>
	public class SingleInstance
	{
		/// <summary>
		/// Constructs the single instance class and sets if this current instance is the first instance
		/// </summary>
		/// <param name="name">Unique identifier for our single instance. e.g. mysingleinstancename_guid</param>
		public SingleInstance( string name, Guid guid )
		{
			this.name = name;
			this.guid = guid;
		}
		
		/// <summary>
		/// Call this from your entry point (e.g. Program.cs, Main() in WinForms) to see if this is the first instance of this application
		/// if this is false, then you should chances are that you want to shut down your application to prevent mutli instances of your
		/// application. In most cases shutting down the application is the only thing you need to do if this is false.
		/// </summary>
		public bool IsFirstInstance
		{
			get
			{
				// The mutex is created on the first read only; later reads return the cached
				// answer.
				if(instanceMutex == null)
				{
					isFirstInstance = false;
					// isFirstInstance is true only if this call created the named mutex. Otherwise
					// another process already holds it.
					instanceMutex = new Mutex(true, UniqueMutexName, out isFirstInstance);
					GC.KeepAlive( instanceMutex ); //we don't ever release it until our application runs out of scope
					// Under Mono a named mutex stays inside its process; the lock file is seen by all.
					isFirstInstance = LockInstanceFile() && isFirstInstance;
				}
				return isFirstInstance;
			}
		}

		/// <summary>
		/// Locks one byte of a file named after the mutex, at this process's id, for as long as
		/// the process runs. Gives true when no other running instance holds a byte of it.
		/// </summary>
		private bool LockInstanceFile()
		{
			bool alone = true;
			instanceLock = new FileStream( Path.Combine( Path.GetTempPath(), UniqueMutexName + ".lock" ),
				FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite );
			try
			{
				instanceLock.Lock( 0, int.MaxValue );
				instanceLock.Unlock( 0, int.MaxValue );
			}
			catch( IOException )
			{
				alone = false;
			}
			instanceLock.Lock( Process.GetCurrentProcess().Id, 1 );
			return alone;
		}

		/// <summary>
		/// A unique identifier string for our single instance 'mutex' to identifiy our app with
		/// </summary>
		private string UniqueMutexName
		{
			// Every instance must pass the same name and guid, since the pair forms the
			// system-wide mutex name "name_guid".
			get { return string.Format( "{0}_{1}", name, guid ); }
		}	
		
		/*
		 * Fields
		 */
		
		// Reference to our instance's Mutex
		private Mutex instanceMutex;

		// The lock file this instance holds a byte of
		private FileStream instanceLock;
		
		// Is this our first instance running?
		private bool isFirstInstance;
		private string name = string.Empty;
		private Guid guid = Guid.NewGuid();
	}
}
