using System;
using System.Linq;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>What a notification activation (Universal mode) asks the client to do.</summary>
    public enum ActionArgument
    {
        None,
        Create,
        Execute,
        Recreate,
        SilentInstallAll
    }

    /// <summary>
    /// Reads the command line of a notification activation in Universal mode:
    /// "dcu.centennial" followed by the action (Create, Execute, Recreate) and its parameters.
    /// </summary>
    public static class ArgumentHelper
    {
        /// <summary>The schema of the client's notification activations.</summary>
        public const string NOTIFICATION_SCHEMA = "dcu.centennial";

        /// <summary>Whether the command line is a notification activation with a known action.</summary>
        public static bool IsValidNotificationArgs(string[] args)
        {
            return GetActionArgument(args) != ActionArgument.None;
        }

        /// <summary>Whether the command line asks to execute a notification's action.</summary>
        public static bool IsValidExecuteNotificationArgs(string[] args)
        {
            return GetActionArgument(args) == ActionArgument.Execute;
        }

        /// <summary>The action of a notification activation, None when the command line is not one.</summary>
        public static ActionArgument GetActionArgument(string[] args)
        {
            if (args == null || args.Length < 2 || args[0].IndexOf(NOTIFICATION_SCHEMA, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return ActionArgument.None;
            }

            ActionArgument action;
            string name = args[1].Trim().TrimStart('/', '-');
            return Enum.TryParse(name, true, out action) && Enum.IsDefined(typeof(ActionArgument), action) ? action : ActionArgument.None;
        }
    }
}
