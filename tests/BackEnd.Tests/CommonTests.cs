/*
 * Checks two shared types of the sync code: that SyncStats.ToString reports each count set on it
 * under its own label, and that a DALSyncProgressHandler passes its DALProgressEventArgs through
 * with the constructor's three arguments in the max, val and message fields.
 */
using System;
using System.Collections.Generic;
using AldaVio.ES.Common;
using Xunit;

namespace BackEnd.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SyncStatsReportNamesEveryCount()
        {
            SyncStats stats = new SyncStats
            {
                CollectionName = "Customers",
                SyncDirection = SyncDirection.Export,
                RecordsAddedThere = 7,
                RecordsDeletedThere = 2,
                RecordsConflictingHere = 1,
                FinalRecordCount = 5,
                ElapsedTime = TimeSpan.FromSeconds(3)
            };

            string report = stats.ToString();

            // Labels are matched exactly, spacing and wording included, but their order in the
            // report is not checked.
            Assert.Contains("CollectionName = Customers", report);
            Assert.Contains("Sync Direction = Export", report);
            Assert.Contains("Records Added There = 7", report);
            Assert.Contains("Records Delete There = 2", report);
            Assert.Contains("Records Conflicting Here = 1", report);
            Assert.Contains("Final Record Count = 5", report);
            Assert.Contains("ElapsedTime = 00:00:03", report);
            Assert.False(stats.Failed);
        }

        [Fact]
        public void ProgressReachesTheHandler()
        {
            List<DALProgressEventArgs> seen = new List<DALProgressEventArgs>();
            DALSyncProgressHandler handler = (sender, e) => seen.Add(e);

            // The handler is called directly, with no sync running, so only the argument order
            // max, value, message is checked.
            handler(this, new DALProgressEventArgs(10, 4, "row 4"));

            Assert.Single(seen);
            Assert.Equal(10, seen[0].max);
            Assert.Equal(4, seen[0].val);
            Assert.Equal("row 4", seen[0].message);
        }
    }
}
