using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Torritix.GUI.Core
{
    /// <summary>
    /// The classic command line of the client: each argument is an option ("/Name", "-Name" or "Name", any case);
    /// the first one is also the command line result (e.g. OutOfBoxExperience, Automation).
    /// </summary>
    public static class Arguments
    {
        private static readonly HashSet<string> _Options = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The first option of the last command line parsed (empty when there was none).</summary>
        public static string commandLineResult { get; private set; } = string.Empty;

        /// <summary>Reads the options of a command line given to the application.</summary>
        public static void ParseCommandLine(string[] args, Application application)
        {
            _Options.Clear();
            commandLineResult = string.Empty;
            if (args == null)
            {
                return;
            }

            foreach (string arg in args.Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                string option = arg.Trim().TrimStart('/', '-');
                int value = option.IndexOfAny(new[] { '=', ':' });
                if (value > 0)
                {
                    option = option.Substring(0, value);
                }
                if (commandLineResult.Length == 0)
                {
                    commandLineResult = option;
                }
                _Options.Add(option);
            }
        }

        /// <summary>Whether the option was on the command line.</summary>
        public static bool CheckOption(string option)
        {
            return _Options.Contains(option);
        }
    }
}
