namespace DBASampleTool
{
    /// <summary>
    /// Kind of database object a tree node, the list view or a child form shows.
    /// </summary>
    public enum TypeOfInfo
    {
        Database,
        Tables,
        Table,
        Columns,
        Column,
        Indexes,
        Index,
        Constraints,
        Constraint,
        ForeignKeys,
        Relationships,
        Relationship,
        Views,
        View,
        ViewColumns,
        ViewColumn,
        Programmability,
        Assemblies,
        Assembly,
        ClrProcs,
        ClrProc,
        Triggers,
        Trigger,
        StoredProcs,
        StoredProc,
        StoredProcParams,
        StoredProcParam,
        Udfs,
        Udf
    }
}
