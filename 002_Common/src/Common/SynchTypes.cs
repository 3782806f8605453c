/*
 * Gathers the outcome of syncing one collection between two data sources, counting added, deleted,
 * updated, conflicting and orphaned records separately for the "Here" and "There" sides. Alongside
 * the counts it holds the elapsed time, final record count, direction and a failure flag. ToString
 * renders these as one "label = value" line each. The enums name the conflict policy, the sync
 * direction and the overall result.
 */
using System;
using System.Text;

namespace AldaVio.ES.Common
{
    //Data synchroniazation classes
    public class SyncStats
    {
        //Captures stats for each class sync between two data sources
        public SyncStats()
        {
            // A new instance starts unfailed, with every counter at zero, ElapsedTime at
            // TimeSpan.Zero and CollectionName null.
            this.Failed = false;
        }

        public int RecordsAddedHere { get; set; }
        public int RecordsAddedThere { get; set; }
        public int RecordsDeletedHere { get; set; }
        public int RecordsDeletedThere { get; set; }
        public int RecordsUpdatedHere { get; set; }
        public int RecordsUpdatedThere { get; set; }
        public int RecordsConflictingHere { get; set; }
        public int RecordsConflictingThere { get; set; }
        public int RecordsOrphanedHere { get; set; }
        public int RecordsOrphanedThere { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public string CollectionName { get; set; }
        public SyncDirection SyncDirection { get; set; }
        public int FinalRecordCount { get; set; }
        
        /// <summary>
        /// Failed is kept apart from the counters, and ToString does not print it, so a failed sync
        /// can only be spotted by reading this flag.
        /// </summary>
        public bool Failed { get; set; }

        public override string ToString()
        {
            StringBuilder d = new StringBuilder();
            // A null CollectionName concatenates as empty text, giving "CollectionName = ".
            d.AppendLine("CollectionName = " + this.CollectionName);
            // If SyncDirection was never set, it prints "Import", the enum's zero value.
            d.AppendLine("Sync Direction = " + this.SyncDirection.ToString());
            d.AppendLine("Records Added Here = " + this.RecordsAddedHere.ToString());
            d.AppendLine("Records Added There = " + this.RecordsAddedThere.ToString());
            d.AppendLine("Records Deleted Here = " + this.RecordsDeletedHere.ToString());
            d.AppendLine("Records Delete There = " + this.RecordsDeletedThere.ToString());
            d.AppendLine("Records Updated Here = " + this.RecordsUpdatedHere.ToString());
            d.AppendLine("Records Updated There = " + this.RecordsUpdatedThere.ToString());
            // Orphaned lines come before the conflicting lines here, unlike the property order
            // above.
            d.AppendLine("Records Orphaned Here = " + this.RecordsOrphanedHere.ToString());
            d.AppendLine("Records Orphaned There = " + this.RecordsOrphanedThere.ToString());
            d.AppendLine("Records Conflicting Here = " + this.RecordsConflictingHere.ToString());
            d.AppendLine("Records Conflicting There = " + this.RecordsConflictingThere.ToString());
            d.AppendLine("Final Record Count = " + this.FinalRecordCount.ToString());
            d.AppendLine("ElapsedTime = " + this.ElapsedTime.ToString());

            return d.ToString();
        }
    }

    //What action should be taken when conflict encountered
    public enum ConflictDirective
    {
        CopyToCoflictdb,
        Fail
    }

    //Specifies the direction of syncronization
    public enum SyncDirection
    {
        Import,
        Export,
        Bidirectional
    }

    public enum SyncResults
    {
        Success,
        Conflicts,
        Failed
    }
}
