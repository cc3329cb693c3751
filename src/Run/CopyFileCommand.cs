/*
 * Client mode that asks a running server to copy files. It puts the copy-file argument from the
 * switches into a Command, serializes it, sends it and parses the reply. It returns 258, or -258
 * when the reply says CopyFails or any step throws.
 */
using System;
using FileCopier.Data;
using FileCopier.Switches;
using FileCopier.Run.Implement;
using FileCopier.Data.Requests;

namespace FileCopier.Run
{
    public class CopyFileCommand : ApplicationBase, IApplicationRun
    {
        public int Run()
        {
            FileCopierSwitches switches = FileCopierSwitches.Switches;
            int returnCode = (int)FileCopierCode.CopyFileCommand;

            try
            {
                Command command = Command.CommandCopyFile;
                command.CommandArgs.Add(switches.CopyFileCommand);
                Console.Error.WriteLine(switches.CopyFileCommand);
                string commandStr = DataSerializer<Command>.ToXml(command);

                string response = string.Empty;
                SendMessage(commandStr, out response);

                ResponseFileCopy responseFileCopy = ResponseFileCopy.FromResponse(response);
                // Only CopyFails counts as failure; CopyOk or DestNotEmpty keep the positive code.
                if(responseFileCopy.FileCopyStatus == FileCopyStatus.CopyFails)
                {
                    returnCode = -((int)FileCopierCode.CopyFileCommand);
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                returnCode = -((int)FileCopierCode.CopyFileCommand);
            }

            return returnCode;
        }
    }
}
