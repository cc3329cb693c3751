/*
 * Prints one line for each command line switch of FileCopierSwitches, found by reflection over its
 * public properties and their switch attributes, then returns the Help code as the exit code.
 */
using System;
using System.Reflection;
using CommandLineHelper;
using FileCopier.Switches;

namespace FileCopier.Run
{
    public class Help : IApplicationRun
    {
        public int Run()
        {
            foreach (PropertyInfo property in typeof(FileCopierSwitches).GetProperties())
            {
                CommandLineSwitchAttribute sw = (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineSwitchAttribute));
                if (sw == null) continue;
                CommandLineAliasAttribute alias = (CommandLineAliasAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineAliasAttribute));
                // For example, a switch Help with alias h prints "-Help (-h)", a tab and its
                // description.
                Console.WriteLine("-{0}{1}\t{2}", sw.Name, alias == null ? string.Empty : " (-" + alias.Alias + ")", sw.Description);
            }
            return (int)FileCopierCode.Help;
        }
    }
}
