/*
 * Runs the example named by the first argument and returns 0 after it. An empty or unknown choice
 * prints usage to standard error and returns 2. The migration example takes its file from the
 * second argument, or uses migration.vdb5 when none is given.
 */
using System;

namespace BackEnd.Examples
{
    // One short example per library; the first argument picks it.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "common":
                    CommonExample.Run();
                    return 0;
                case "syntax":
                    SyntaxExample.Run();
                    return 0;
                case "migration":
                    MigrationExample.Run(args.Length > 1 ? args[1] : "migration.vdb5");
                    return 0;
                default:
                    Console.Error.WriteLine("usage: BackEnd.Examples common | syntax | migration FILE");
                    return 2;
            }
        }
    }
}
