/*
 * Picks one startup mode for the process, caches it and runs it. The choice is made once, under a
 * lock, and stored in a static field, so later reads of ApplicationRun reuse it. A test switch
 * wins outright. Otherwise, in the first instance, it either becomes the server directly or, when
 * a query was requested, starts its own executable with -f and waits before falling through to the
 * switch-selected mode. RunApplication turns any escaped exception into the Unknown exit code.
 */
using System;
using System.Windows.Forms;
using AppModule.InterProcessComm;
using FileCopier.Controller;
using FileCopier.Utils;
using System.Threading;
using System.Diagnostics;
using FileCopier.Data;
using FileCopier.Data.Requests;
using FileCopier.Switches;
using FileCopier.Patern;
using System.Reflection;

namespace FileCopier.Run
{
    public class ApplicationRunFactory : SingletonPatern<ApplicationRunFactory>, IApplicationRun
    {
        /// <summary>
        /// Cached run mode shared across the process; null until ApplicationRun is first read.
        /// </summary>
        private static IApplicationRun applicationRun = null;
        private static object applicationRunLocker = new object();

        public IApplicationRun ApplicationRun
        {
            get
            {
                IApplicationRun appRun = null;
                lock (applicationRunLocker)
                {
                    // Lazy setup under the lock means ApplicationRunFromSwitch runs at most once,
                    // even with concurrent readers. This matters because it may start a child
                    // process.
                    applicationRun = applicationRun == null ? ApplicationRunFromSwitch : applicationRun;
                    appRun = applicationRun;
                }
                return appRun;
            }
        }

        private IApplicationRun ApplicationRunFromSwitch
        {
            get
            {
                IApplicationRun appRun = null;
                FileCopierSwitches switches = FileCopierSwitches.Switches;

                if (switches.Test)
                {
                    return new Test();
                }

                // Only the first instance does this startup work; later instances go straight to
                // the switch-selected mode below.
                if (ApplicationController.Singleton.SingleInstance.IsFirstInstance)
                {
                    if (!switches.QueryAvailable)
                    {
                        return new Default();
                    }

                    Assembly ass = Assembly.GetExecutingAssembly();
                    ProcessStartInfo psInfo = new ProcessStartInfo(ass.Location);
                    psInfo.Arguments = "-f";
                    Process p = new Process();
                    p.StartInfo = psInfo;
                    if (p.Start())
                    {
                        // Pauses two seconds after a successful start so the child is running
                        // before this process continues into the query mode.
                        Thread.Sleep(2000);
                    }
                    p.Dispose();
                }

                Console.Error.WriteLine("Switch:{0}", switches.FileCopierMode);
                // Any mode not listed, including Default and Unknown, falls back to the server.
                switch (switches.FileCopierMode)
                {
                    case FileCopierMode.ForceServer:
                        appRun = new Default();
                        break;
                    case FileCopierMode.QueryAvailable:
                        appRun = new QueryAvailable();
                        break;
                    case FileCopierMode.QueryShutDown:
                        appRun = new ShutDown();
                        break;
                    case FileCopierMode.Help:
                        appRun = new Help();
                        break;
                    case FileCopierMode.CopyFileCommand:
                        appRun = new CopyFileCommand();
                        break;
                    default:
                        appRun = new Default();
                        break;
                }

                return appRun;
            }
        }

        public int Run()
        {
            return ApplicationRun.Run();
        }

        public static int RunApplication()
        {
            int exitCode = 0;
            try
            {
                exitCode = ApplicationRunFactory.Singleton.Run();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(ex.StackTrace);

                if(ex.InnerException != null)
                {
                    Console.Error.WriteLine(ex.InnerException.Message);
                    Console.Error.WriteLine(ex.InnerException.StackTrace);
                }

                // Any exception becomes 65535, so the caller always receives an exit value.
                exitCode = (int)FileCopierCode.Unknown;
            }
            return exitCode;
        }

    }
}
