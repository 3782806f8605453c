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
                default:
                    Console.Error.WriteLine("usage: BackEnd.Examples common");
                    return 2;
            }
        }
    }
}
