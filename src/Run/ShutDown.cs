/*
 * Asks the running server over the pipe to shut down and returns the ShutDown code, or its
 * negation when ResponseShutDown.FromResponse yields null for the answer.
 */
using FileCopier.Data;
using FileCopier.Data.Requests;
using FileCopier.Run.Implement;
using FileCopier.Switches;

namespace FileCopier.Run
{
    public class ShutDown : ApplicationBase, IApplicationRun
    {
        public int Run()
        {
            int returnCode = (int)FileCopierCode.ShutDown;

            string response = string.Empty;
            SendMessage(DataSerializer<Command>.ToXml(Command.CommandShutDown), out response);
            if (ResponseShutDown.FromResponse(response) == null)
            {
                returnCode = -(int)FileCopierCode.ShutDown;
            }

            return returnCode;
        }
    }
}
