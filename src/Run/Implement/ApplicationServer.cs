/*
 * Runs the process as the server that other instances talk to. Run subscribes OnRequest to
 * ApplicationController.Request and initializes the channel manager. It then blocks in the
 * WinForms message loop until the main form closes, and afterwards stops the channel and writes
 * the activity log to standard error. Each incoming request string is parsed into a Command and
 * sent to a handler that returns an XML reply. The busy query reports the recorder drive letter
 * and busy flag, shutdown returns a default ResponseShutDown, and copy loads a command file and
 * hands it to FileCopyAsync.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using AppModule.InterProcessComm;
using FileCopier.Controller;
using FileCopier.Utils;
using System.Diagnostics;
using FileCopier.Data;
using FileCopier.Data.Requests;
using FileCopier.Switches;
using Microsoft.Win32;

namespace FileCopier.Run.Implement
{
    public class ApplicationServer : ApplicationBase, IApplicationRun
    {
        private delegate string RequestArgs(object args);

        /// <summary>
        /// Unknown names leave calls null and return the plain text "Unknown Command". A handler
        /// that throws is logged and yields an empty string. Parsing sits outside the try, so
        /// malformed XML propagates to the caller.
        /// </summary>
        private string OnRequest(string request)
        {
            string result = string.Empty;
            RequestArgs calls = null;

            Command command = Command.FromXml(request);
            switch (command.Name)
            {
                case CommandName.IsBuzzy:
                    calls = new RequestArgs(ProcessIsBuzy);
                    break;
                case CommandName.ShutDown:
                    calls = new RequestArgs(ProcessShutDown);
                    break;
                case CommandName.CopyFile:
                    calls = new RequestArgs(ProcessCopy);
                    break;
                default:
                    result = string.Format("Unknown Command");
                    break;
            }
            try
            {
                Console.Error.WriteLine("Command args count {0}", command.CommandArgs.Count);
                if (calls != null)
                {
                    result = calls(command.CommandArgs);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            return result;
        }

        private static string ProcessIsBuzy(object state)
        {
            ResponseBuzzy responseBuzzy = new ResponseBuzzy();

            ICDBurn icdBurn = ApplicationController.GetICDBurn();
            StringBuilder sb = new StringBuilder();
            // Four spaces give the buffer length before the shell writes the drive string into it.
            // Trim then removes any leftover padding.
            sb.Append("    ");
            icdBurn.GetRecorderDriveLetter(sb, 4);
            responseBuzzy.DriverLetter = sb.ToString().Trim();
            responseBuzzy.IsBuzzy = ApplicationController.Singleton.IsBuzy;
            return responseBuzzy.ToXml();
        }

        private static string ProcessShutDown(object state)
        {
            ResponseShutDown responseShutDown = new ResponseShutDown();
            return responseShutDown.ToXml();
        }

        /// <summary>
        /// Expects exactly one argument, the path to a command file. With any other count, or while
        /// the controller is busy, it returns a ResponseFileCopy whose status it never sets.
        /// </summary>
        private string ProcessCopy(object state)
        {
            Console.Error.WriteLine(state.GetType());
            // CommandArgs arrives typed as object; a value that is not an ArgList is treated as an
            // empty list.
            ArgList args = state as ArgList;
            args = args == null ? new ArgList() : args;
            ResponseFileCopy response = new ResponseFileCopy();
            Console.Error.WriteLine("ProcessCopy: argsCount {0}", args.Count);
            if (args.Count == 1)
            {
                string fileName = args[0];
                if (!ApplicationController.Singleton.IsBuzy)
                {
                    FileInfo trophyInfo = new FileInfo(fileName);
                    try
                    {
                        trophy trop = DataSerializer<trophy>.LoadXml(trophyInfo.FullName);
                        Console.Error.WriteLine(DataSerializer<FileCopierCommand>.ToXml(trop.FileCopierCommand));
                        // A false result leaves the status as the response was constructed.
                        bool success = ApplicationController.Singleton.FileCopyAsync(trop.FileCopierCommand);
                        if (success)
                        {
                            response.FileCopyStatus = FileCopyStatus.CopyOk;
                        }
                        // The command file is deleted once it has been read, whatever
                        // FileCopyAsync returned, unless it is marked read-only.
                        if (!trophyInfo.IsReadOnly)
                        {
                            trophyInfo.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        // A failure to load, start or delete all report CopyFails.
                        response.FileCopyStatus = FileCopyStatus.CopyFails;
                    }
                }
            }
            return response.ToXml();
        }


        private void CreateRegKey()
        {
        }

        private void DeleteRegKey()
        {
        }


        /// <summary>
        /// The handler is subscribed before the channel starts. Stop runs only after LaunchGui
        /// returns. An exception anywhere returns Unknown and skips the remaining steps, including
        /// Stop.
        /// </summary>
        public int Run()
        {
            try
            {
                CreateRegKey();
                ApplicationController.Request += OnRequest;
                IChannelManager channelManager = ApplicationController.ChannelManager;
                channelManager.Initialize();

                LaunchGui();

                channelManager.Stop();
                Console.Error.WriteLine(LogController.ActivityRef);
                DeleteRegKey();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
                return (int)FileCopierCode.Unknown;
            }
            return (int)FileCopierCode.Default;
        }


        /// <summary>
        /// Application.Run blocks this thread until the FileCopierForm closes.
        /// </summary>
        private void LaunchGui()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FileCopierForm());
        }
    }
}
