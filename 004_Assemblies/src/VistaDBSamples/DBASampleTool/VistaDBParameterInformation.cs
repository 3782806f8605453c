using VistaDB;

namespace DBASampleTool
{
    /// <summary>
    /// A parameter of a stored procedure or UDF as sp_stored_procedures() and sp_udf() describe it.
    /// </summary>
    public class VistaDBParameterInformation
    {
        public string Name;
        public VistaDBType Type;
        public int Orninal;
        public bool OutParameter;
        public string DefaultValue;
    }
}
