namespace DBASampleTool
{
    /// <summary>
    /// Data window settings of one table, kept in the database configuration.
    /// </summary>
    public struct TableConfigInfo
    {
        public bool IsFilter;
        public string Filter;
        public bool IsScope;
        public string ScopeLow;
        public string ScopeHigh;
        public string IndexName;
        public int FieldsOrder;
        public bool IsFts;
        public string FtsField;
        public string FtsPattern;
        public int RecNo;
        public string FindExpression;
        public string EvalTest;
        public int DefaultSettings;
        public int SelectedTab;
    }
}
