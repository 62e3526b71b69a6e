/*
 * Searches the process command line for a flag written as a dash plus the given name, matched
 * case-insensitively under the current culture. When a value is required, it returns the argument
 * after the flag: with arguments app, -Port, 8080, TryGetArgument("port", true, out v) returns
 * true and sets v to 8080.
 */
using System;

namespace IxvoNo.Helpers
{
    public static class CommandLineArgumentExtractor
    {
        public static bool TryGetArgument(string argument, bool requiresValue, out string value)
        {
            value = null;
            var commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs == null)
                return false;

            var searchString = "-" + argument;
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (!string.Equals(commandLineArgs[i], searchString, StringComparison.CurrentCultureIgnoreCase))
                    continue;
                if (!requiresValue)
                    return true;

                // A matching flag in the last position has nothing after it, so the loop ends and
                // the method returns false.
                if (commandLineArgs.Length <= i + 1)
                    continue;

                value = commandLineArgs[i + 1];
                return true;
            }

            return false;
        }
    }
}
