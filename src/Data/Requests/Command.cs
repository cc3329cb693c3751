/*
 * Defines the request message sent over the pipe: a command name stored as an XML attribute plus a
 * list of string arguments. Create and the static properties build fresh commands, and FromXml
 * parses one through CommandSerializer.
 */
#region using

using System;
using System.Xml.Serialization;

#endregion

namespace FileCopier.Data.Requests
{
    [Serializable]
    [XmlInclude(typeof(ArgList))]
    public class Command
    {
        public Command()
        {
        }

        public static Command Create(CommandName name)
        {
            Command command = new Command();
            command.Name = name;
            return command;
        }

        public static Command CommandUnknown
        {
            get { return Command.Create(CommandName.Unknown); }
        }

        public static Command FromXml(string xmlCommand)
        {
            // Never returns null: XML that fails to parse becomes a new Unknown command.
            return CommandSerializer.ParseXml(xmlCommand) ?? CommandUnknown;
        }

        private CommandName name = CommandName.Unknown;

        private ArgList commandArgs = new ArgList();

        public ArgList CommandArgs
        {
            get { return commandArgs; }
            set { commandArgs = value; }
        }

        [XmlAttribute]
        public CommandName Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Each read returns a new instance, so callers may add arguments without affecting other
        /// commands.
        /// </summary>
        public static Command CommandBuzzy { get { return Create(CommandName.IsBuzzy); } }
        public static Command CommandShutDown { get { return Create(CommandName.ShutDown); } }
        public static Command CommandCopyFile { get { return Create(CommandName.CopyFile); } }
    }
}
