/*
 * Holds CLRProcInfo entries in an ArrayList and finds or removes the first one whose
 * FullHostedName equals a given name under culture-sensitive CompareTo.
 */
using System.Collections;
using System.Reflection;

namespace DBASampleTool
{
    internal class CLRProcInfoList : ArrayList
    {
        public new CLRProcInfo this[int index]
        {
            // Entries that are not CLRProcInfo come back as null.
            get { return base[index] as CLRProcInfo; }
        }

        public int Add(
            string name, 
            string fullHostedName, 
            string signature, 
            string description, 
            ParameterInfo[] paramList)
        {
            return Add(new CLRProcInfo(name, fullHostedName, signature, description, paramList));
        }

        public void DropByFullName(string fullName)
        {
            foreach(CLRProcInfo p in this)
                if (p.FullHostedName.CompareTo(fullName) == 0)
                {
                    Remove(p);
                    // Stopping after Remove keeps the enumerator from throwing on the changed
                    // list, so only the first match goes.
                    break;
                }
        }

        public CLRProcInfo GetByFullName (string fullName)
        {
            foreach (CLRProcInfo p in this)
                if (p.FullHostedName.CompareTo(fullName) == 0)
                    return p;
            return null;
        }
    }
}
