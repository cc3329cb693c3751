// Stand-in for the command line parsing library FileCopierSwitches uses: its two attributes and
// its Parser, with only the members FileCopier calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace CommandLineHelper
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineSwitchAttribute : Attribute
    {
        private string name;
        private string description;

        public CommandLineSwitchAttribute(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        public string Name
        {
            get { return name; }
        }

        public string Description
        {
            get { return description; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineAliasAttribute : Attribute
    {
        private string alias;

        public CommandLineAliasAttribute(string alias)
        {
            this.alias = alias;
        }

        public string Alias
        {
            get { return alias; }
        }
    }

    /// <summary>
    /// Sets the target's switch properties from a whole command line. The first word is the
    /// program itself and is skipped; "-name" or "/name" sets a bool property true, and
    /// "-name:text" gives a string property the text after the colon. Unknown words are ignored.
    /// </summary>
    public class Parser
    {
        private string commandLine;
        private object target;

        public Parser(string commandLine, object target)
        {
            this.commandLine = commandLine ?? string.Empty;
            this.target = target;
        }

        public void Parse()
        {
            List<string> words = SplitWords(commandLine);
            for (int i = 1; i < words.Count; i++)
            {
                // Mono quotes a whole argument that holds a space, so a leading quote may stand
                // before the switch sign.
                string word = words[i].TrimStart('"');
                if (word.Length < 2 || (word[0] != '-' && word[0] != '/')) continue;
                int colon = word.IndexOf(':');
                string name = colon < 0 ? word.Substring(1) : word.Substring(1, colon - 1);
                string value = colon < 0 ? string.Empty : word.Substring(colon + 1);
                PropertyInfo property = FindSwitch(name);
                if (property == null) continue;
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(target, true, null);
                }
                else if (property.PropertyType == typeof(string))
                {
                    property.SetValue(target, value, null);
                }
            }
        }

        private PropertyInfo FindSwitch(string name)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties())
            {
                CommandLineSwitchAttribute sw = (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineSwitchAttribute));
                if (sw == null) continue;
                CommandLineAliasAttribute alias = (CommandLineAliasAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineAliasAttribute));
                if (string.Equals(sw.Name, name, StringComparison.OrdinalIgnoreCase) ||
                    (alias != null && string.Equals(alias.Alias, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits on white space outside double quotes; the quotes stay in the words.
        /// </summary>
        private static List<string> SplitWords(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') quoted = !quoted;
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0) words.Add(word.ToString());
                    word.Length = 0;
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0) words.Add(word.ToString());
            return words;
        }
    }
}
