// Stand-in for VistaDB's DDA interfaces (database, table, schema and their information objects).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VistaDB.DDA
{
    public interface IVistaDBDDA : IDisposable
    {
        IVistaDBDatabase CreateDatabase(string fileName, string password, int pageSize, int lcid, bool caseSensitive, string description);
        IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password);
    }

    public interface IVistaDBDatabase : IDisposable
    {
        bool IsClosed { get; }
        CultureInfo Culture { get; }
        bool CaseSensitive { get; }
        string Description { get; set; }
        int PageSize { get; }
        int TransactionLevel { get; }
        IVistaDBRelationshipCollection Relationships { get; }
        void SetPassword(string password);
        void Close();
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        List<string> GetTableNames();
        IVistaDBTableSchema NewTable(string tableName);
        IVistaDBTableSchema TableSchema(string tableName);
        IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly);
        void AlterTable(string tableName, IVistaDBTableSchema schema);
        void DropTable(string tableName);
        IVistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly);
        void AddAssembly(string assemblyName, string fileName, string description);
        void DropAssembly(string assemblyName, bool force);
        IVistaDBAssemblyCollection GetAssemblies();
        void RegisterClrProcedure(string procedureName, string clrHostedMethod, string assemblyName, string description);
        void UnregisterClrProcedure(string procedureName);
        IVistaDBClrProcedureCollection GetClrProcedures();
        void RegisterClrTrigger(string triggerName, string clrHostedMethod, string assemblyName, string tableName, TriggerAction action, string description);
        void UnregisterClrTrigger(string triggerName);
        IVistaDBClrTriggerCollection GetClrTriggers();
    }

    public interface IVistaDBValue
    {
        object Value { get; }
    }

    public interface IVistaDBRow
    {
        int Count { get; }
    }

    /// <summary>
    /// This stub's table can only be read: it moves through rows and reads values by column
    /// position, while VistaDB's own table interface also inserts, edits, deletes and posts rows
    /// and reads values by column name.
    /// </summary>
    public interface IVistaDBTable : IDisposable
    {
        string Name { get; }
        long RowCount { get; }
        bool IsClosed { get; }
        bool EndOfTable { get; }
        IVistaDBRow CurrentRow { get; }
        void First();
        void Next();
        IVistaDBValue Get(int index);
        void Close();
    }

    public interface IVistaDBTableSchema : IEnumerable<IVistaDBColumnAttributes>
    {
        string Name { get; set; }
        string Description { get; set; }
        int ColumnCount { get; }
        IVistaDBColumnAttributes this[int index] { get; }
        IVistaDBColumnAttributes this[string name] { get; }
        IVistaDBIdentityCollection Identities { get; }
        IVistaDBDefaultValueCollection DefaultValues { get; }
        IVistaDBIndexCollection Indexes { get; }
        IVistaDBConstraintCollection Constraints { get; }
        IVistaDBRelationshipCollection ForeignKeys { get; }
        IVistaDBColumnAttributes AddColumn(string name, VistaDBType type, int maxLength, int codePage);
        void DefineColumnAttributes(string name, bool allowNull, bool readOnly, bool encrypted, bool packed, string caption, string description);
        void DefineDefaultValue(string columnName, string expression, bool useInUpdate, string description);
        void DefineIdentity(string columnName, string seedValue, string stepExpression);
        void DefineIndex(string name, string keyExpression, bool primary, bool unique);
        void DefineConstraint(string name, string expression, string description, bool insertion, bool update, bool delete);
        void DefineForeignKey(string name, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description);
        void DefineFullTextIndex(string name, string keyExpression);
        void DropIndex(string name);
        void DropConstraint(string name);
        void DropForeignKey(string name);
        void DropColumn(string name);
        void DropIdentity(string columnName);
        void DropDefaultValue(string columnName);
    }

    public interface IVistaDBColumnAttributes : IVistaDBValue
    {
        string Name { get; }
        VistaDBType Type { get; }
        Type SystemType { get; }
        int MaxLength { get; }
        int CodePage { get; }
        bool AllowNull { get; }
        bool ReadOnly { get; }
        bool Encrypted { get; }
        bool Packed { get; }
        bool ExtendedType { get; }
        string Caption { get; }
        string Description { get; }
    }

    public interface IVistaDBIdentityInformation
    {
        string ColumnName { get; }
        string SeedValue { get; }
        string StepExpression { get; }
    }

    public interface IVistaDBDefaultValueInformation
    {
        string ColumnName { get; }
        string Expression { get; }
        bool UseInUpdate { get; }
        string Description { get; }
    }

    public interface IVistaDBKeyColumn
    {
        int RowIndex { get; }
        bool Descending { get; }
    }

    public interface IVistaDBIndexInformation
    {
        string Name { get; }
        string KeyExpression { get; }
        IVistaDBKeyColumn[] KeyStructure { get; }
        bool Primary { get; }
        bool Unique { get; }
        bool FullTextSearch { get; }
        bool FKConstraint { get; }
    }

    public interface IVistaDBConstraintInformation
    {
        string Name { get; }
        string Expression { get; }
        string Description { get; }
        bool AffectsInsertion { get; }
        bool AffectsUpdate { get; }
        bool AffectsDelete { get; }
    }

    public interface IVistaDBRelationshipInformation
    {
        string Name { get; }
        string ForeignTable { get; }
        string ForeignKey { get; }
        string PrimaryTable { get; }
        VistaDBReferentialIntegrity UpdateIntegrity { get; }
        VistaDBReferentialIntegrity DeleteIntegrity { get; }
        string Description { get; }
    }

    public interface IVistaDBAssemblyInformation
    {
        string Name { get; }
        string FullName { get; }
        string ImageRuntimeVersion { get; }
        string Description { get; }
        IVistaDBClrProcedureCollection Procedures { get; }
    }

    public interface IVistaDBClrProcedureInformation
    {
        string Name { get; }
        string AssemblyName { get; }
        string FullHostedName { get; }
        string Signature { get; }
        string Description { get; }
    }

    public interface IVistaDBClrTriggerInformation : IVistaDBClrProcedureInformation
    {
        string TableName { get; }
        TriggerAction TriggerAction { get; }
    }

    /// <summary>A collection of named objects; the string indexer gives null for an absent name.</summary>
    public interface IVistaDBKeyedCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[string name] { get; }
        ICollection<T> Values { get; }
    }

    public interface IVistaDBIdentityCollection : IVistaDBKeyedCollection<IVistaDBIdentityInformation> { }
    public interface IVistaDBDefaultValueCollection : IVistaDBKeyedCollection<IVistaDBDefaultValueInformation> { }
    public interface IVistaDBIndexCollection : IVistaDBKeyedCollection<IVistaDBIndexInformation> { }
    public interface IVistaDBConstraintCollection : IVistaDBKeyedCollection<IVistaDBConstraintInformation> { }
    public interface IVistaDBRelationshipCollection : IVistaDBKeyedCollection<IVistaDBRelationshipInformation> { }
    public interface IVistaDBAssemblyCollection : IVistaDBKeyedCollection<IVistaDBAssemblyInformation> { }
    public interface IVistaDBClrProcedureCollection : IVistaDBKeyedCollection<IVistaDBClrProcedureInformation> { }
    public interface IVistaDBClrTriggerCollection : IVistaDBKeyedCollection<IVistaDBClrTriggerInformation> { }
}
