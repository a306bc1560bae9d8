/*
 * Thin wrappers over System.Console for the commands' output. WriteError and the status markers
 * temporarily switch the foreground colour and then restore the previous one, so later output
 * keeps its colour. The status markers end the line, so they are meant to complete a progress text
 * printed with Write, as in "Model is loading... [OK]".
 */
using System;

namespace EntityDeveloper.ConsoleApp
{
    static class ConsoleOutput
    {
        public static void Write(string value)
        {
            Console.Write(value);
        }

        public static void WriteLine(string value)
        {
            Console.WriteLine(value);
        }

        public static void WriteBlankLine()
        {
            Console.WriteLine();
        }

        public static void WriteError(string value)
        {
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(value);
            Console.ForegroundColor = oldColor;
        }

        /// <summary>
        /// Returns the suffix only when value is true, for example "file" + PluralSuffix(count !=
        /// 1).
        /// </summary>
        public static string PluralSuffix(bool value, string suffix = "s")
        {
            if (value)
                return suffix;
            else
                return string.Empty;
        }

        /// <summary>
        /// Green "[OK]" or red "[ERROR]" markers, each followed by a newline.
        /// </summary>
        public static class ConsoleStatus
        {
            public static void WriteOk()
            {
                var oldColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("[OK]");
                Console.ForegroundColor = oldColor;
            }

            public static void WriteErrorStatus()
            {
                var oldColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("[ERROR]");
                Console.ForegroundColor = oldColor;
            }
        }
    }
}
