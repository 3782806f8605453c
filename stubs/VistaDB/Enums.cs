// Stand-in for VistaDB's public enums (data types, open modes, trigger actions, referential integrity).
using System;

namespace VistaDB
{
    public enum VistaDBType
    {
        Unknown = -1, Char, NChar, VarChar, NVarChar, Text, NText, TinyInt, SmallInt, Int, BigInt,
        Real, Float, Decimal, Money, SmallMoney, Bit, SmallDateTime, DateTime, Image, VarBinary, UniqueIdentifier
    }

    public enum VistaDBDatabaseOpenMode
    {
        ExclusiveReadWrite, ExclusiveReadOnly, NonexclusiveReadWrite, NonexclusiveReadOnly, SharedReadOnly
    }

    [Flags]
    public enum TriggerAction
    {
        AfterInsert = 1, AfterUpdate = 2, AfterDelete = 4
    }

    public enum VistaDBReferentialIntegrity
    {
        None, Cascade, SetNull, SetDefault
    }
}
