/*
 * Holds the command-line switches and parses them once into a shared instance that the Switches
 * property creates under a lock. FileCopierMode reduces the flags to a single run mode in a fixed
 * order of priority.
 */
using System;
using CommandLineHelper;

namespace FileCopier.Switches
{
	public class FileCopierSwitches
	{
		[CommandLineSwitch("CopyFileCommand", "CopyFileCommand Xml File")]
		[CommandLineAlias("cfc")]
		public string CopyFileCommand
		{
			// Leading and trailing double quotes are stripped on both get and set, so "\"a.xml\""
			// becomes a.xml.
			get { return copyFileCommand.Trim( "\"".ToCharArray() ); }
			set { copyFileCommand = value.Trim( "\"".ToCharArray() ); }
		}
			
		public bool HaveCopyFileCommand
		{
			// The comparison uses the trimmed value, so a value made only of quotes counts as no
			// command.
			get { return string.Empty != this.CopyFileCommand; }
		}

		[CommandLineSwitch("Help", "Show the help")]
		[CommandLineAlias("h")]
		public bool ShowHelp
		{
			get { return showHelp; }
			set { showHelp = value; }
		}

		[CommandLineAlias("f")]
		[CommandLineSwitch("Force", "Force Server Start")]
		public bool Force
		{
			get { return force; }
			set { force = value; }
		}

		[CommandLineAlias("qa")]
		[CommandLineSwitch("QueryAvailable", "Query if output device is available")]
		public bool QueryAvailable
		{
			get { return queryAvailable; }
			set { queryAvailable = value; }
		}

		[CommandLineSwitch("ShutDown", "ShutDown QuickBurn singleton instance")]
		[CommandLineAlias("sd")]
		public bool QueryShutDown
		{
			get { return queryShutDown; }
			set { queryShutDown = value; }
		}
		
		[CommandLineSwitch("Test", "Test purpose")]
		public bool Test
		{
			get { return test; }
			set { test = value; }
		}
		
		/// <summary>
		/// Checks in priority order: Help, Force, QueryAvailable, ShutDown, then the copy command,
		/// with Help as the fallback. For example, -f together with -cfc x.xml gives ForceServer.
		/// </summary>
		public FileCopierMode FileCopierMode
		{
			get
			{
				FileCopierMode result = FileCopierMode.Help;
				if (this.ShowHelp) 
				{
					result = FileCopierMode.Help;
				} 
				else if (this.Force) 
				{
					result = FileCopierMode.ForceServer;
				} 
				else if (this.QueryAvailable) 
				{
					result = FileCopierMode.QueryAvailable;
				}
				else if (this.QueryShutDown) 
				{
					result = FileCopierMode.QueryShutDown;
				}
				else if (this.HaveCopyFileCommand) 
				{
					result = FileCopierMode.CopyFileCommand;
				} else {
					result = FileCopierMode.Help;
				}
				return result;
			}
		}
		
		public static FileCopierSwitches Switches
		{
			get
			{
				FileCopierSwitches result = null;
				// The lock makes concurrent first readers share one parse instead of each building
				// its own instance.
				lock( switchLocker )
				{
					if( switches == null )
					{
						switches = new FileCopierSwitches();
						Parser clParser = new Parser( Environment.CommandLine, switches );
						clParser.Parse();
					}
					result = switches; 
				}
				return result;
			}
		}
		
		public FileCopierSwitches() {}

		/*
		 * Fields
		 */
		private static object		  switchLocker	 = new object();
		/// <summary>
		/// Stays null until the first read of Switches, which fills it from the command line.
		/// </summary>
		private	static FileCopierSwitches switches		 = null;
		private string 		  copyFileCommand = string.Empty;
		private bool 		  showHelp		 ;
		private bool 		  queryAvailable  = false;
		private bool 		  queryShutDown  = false;
		private bool 		  force			 = false;
		private bool 		  test			 = false;
	}
}
