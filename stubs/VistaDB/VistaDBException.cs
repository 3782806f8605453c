// Stand-in for VistaDB's engine exception. Error codes used by the stand-in:
// 100 database file exists, 101 database file not found, 116 missing or wrong password,
// 122 database opened read-only, 130 object not found, 131 object already exists,
// 140 invalid definition or statement, 145 table already exists, 150 constraint violated, 160 other SQLite error.
using System;

namespace VistaDB.Diagnostic
{
    public class VistaDBException : Exception
    {
        public VistaDBException(int errorId, string message, Exception inner = null) : base(message, inner)
        {
            ErrorId = errorId;
        }

        public int ErrorId { get; }

        public bool Contains(int errorId)
        {
            for (Exception e = this; e != null; e = e.InnerException)
                if (e is VistaDBException v && v.ErrorId == errorId)
                    return true;
            return false;
        }
    }
}
