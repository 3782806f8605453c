using System;

namespace AldaVio.ES.Common
{
    //Event to trigger progress events during sync opertation between two data sources
    public class DALProgressEventArgs : EventArgs
    {
        public int max {get; set;}
        public int val {get; set;}
        public string message {get; set;}

        public DALProgressEventArgs()
        {
        
        }

        public DALProgressEventArgs(int max, int val, string mess)
        {
            this.max = max;
            this.val = val;
            this.message = mess;
        }
    }

    //Event handler for DAL providers
    public delegate void DALSyncProgressHandler(object sender, DALProgressEventArgs e);
}
