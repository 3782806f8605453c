/*
 * Simulates importing five customer names. Each step increments SyncStats.RecordsAddedHere and
 * reports progress through a DALProgressEventArgs, which the handler prints as val, max and
 * message. At the end the added count becomes the final count, the stopwatch's elapsed time is
 * stored, and the stats' ToString is printed.
 */
using System;
using System.Diagnostics;
using AldaVio.ES.Common;

namespace BackEnd.Examples
{
    // AldaVio.ES.Common: an import's statistics, its progress and its report.
    internal static class CommonExample
    {
        public static void Run()
        {
            string[] customers = { "Alda", "Vio", "Bryn", "Edda", "Frey" };
            DALSyncProgressHandler progress = (sender, e) =>
                Console.WriteLine("[{0}/{1}] {2}", e.val, e.max, e.message);

            Stopwatch watch = Stopwatch.StartNew();
            SyncStats stats = new SyncStats { CollectionName = "Customers", SyncDirection = SyncDirection.Import };
            for (int i = 0; i < customers.Length; i++)
            {
                stats.RecordsAddedHere++;
                progress(stats, new DALProgressEventArgs(customers.Length, i + 1, "imported " + customers[i]));
            }
            stats.FinalRecordCount = stats.RecordsAddedHere;
            stats.ElapsedTime = watch.Elapsed;
            Console.Write(stats.ToString());
        }
    }
}
