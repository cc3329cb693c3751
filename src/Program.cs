/*
 * Runs from the program's folder, echoes the command line to stderr, runs the chosen mode and
 * exits with its code.
 */
using System;
using System.IO;
using FileCopier.Run;

namespace FileCopier
{
    static class Program
    { 
        [STAThread]
        public static void Main()
        {
        	Directory.SetCurrentDirectory( AppDomain.CurrentDomain.BaseDirectory );
        	Console.Error.WriteLine( Environment.CommandLine );
            int returnCode = ApplicationRunFactory.RunApplication();
            Environment.Exit( returnCode );
        }
    }
}
