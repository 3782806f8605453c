// Stand-in for VistaDB's table schema objects (columns, identities, defaults, indexes, constraints, foreign keys).
using System;
using System.Collections;
using System.Collections.Generic;
using VistaDB.Diagnostic;

namespace VistaDB.DDA
{
    internal class Keyed<T> : IVistaDBKeyedCollection<T> where T : class
    {
        internal readonly List<T> Items = new List<T>();
        private readonly Func<T, string> key;

        internal Keyed(Func<T, string> key) { this.key = key; }

        public int Count => Items.Count;
        public T this[string name] => Items.Find(x => string.Equals(key(x), name, StringComparison.OrdinalIgnoreCase));
        public ICollection<T> Values => Items.AsReadOnly();
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

        internal void Set(T item)
        {
            int i = Items.FindIndex(x => string.Equals(key(x), key(item), StringComparison.OrdinalIgnoreCase));
            if (i < 0) Items.Add(item); else Items[i] = item;
        }

        internal void Remove(string name) => Items.RemoveAll(x => string.Equals(key(x), name, StringComparison.OrdinalIgnoreCase));
    }

    internal sealed class IdentityCollection : Keyed<IVistaDBIdentityInformation>, IVistaDBIdentityCollection { public IdentityCollection() : base(x => x.ColumnName) { } }
    internal sealed class DefaultValueCollection : Keyed<IVistaDBDefaultValueInformation>, IVistaDBDefaultValueCollection { public DefaultValueCollection() : base(x => x.ColumnName) { } }
    internal sealed class IndexCollection : Keyed<IVistaDBIndexInformation>, IVistaDBIndexCollection { public IndexCollection() : base(x => x.Name) { } }
    internal sealed class ConstraintCollection : Keyed<IVistaDBConstraintInformation>, IVistaDBConstraintCollection { public ConstraintCollection() : base(x => x.Name) { } }
    internal sealed class RelationshipCollection : Keyed<IVistaDBRelationshipInformation>, IVistaDBRelationshipCollection { public RelationshipCollection() : base(x => x.Name) { } }
    internal sealed class AssemblyCollection : Keyed<IVistaDBAssemblyInformation>, IVistaDBAssemblyCollection { public AssemblyCollection() : base(x => x.Name) { } }
    internal sealed class ClrProcedureCollection : Keyed<IVistaDBClrProcedureInformation>, IVistaDBClrProcedureCollection { public ClrProcedureCollection() : base(x => x.Name) { } }
    internal sealed class ClrTriggerCollection : Keyed<IVistaDBClrTriggerInformation>, IVistaDBClrTriggerCollection { public ClrTriggerCollection() : base(x => x.Name) { } }

    internal sealed class Column : IVistaDBColumnAttributes
    {
        private static readonly Type[] clrTypes =
        {
            typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(byte), typeof(short), typeof(int), typeof(long),
            typeof(float), typeof(double), typeof(decimal), typeof(decimal), typeof(decimal), typeof(bool), typeof(DateTime), typeof(DateTime), typeof(byte[]), typeof(byte[]), typeof(Guid)
        };

        internal Schema Owner;
        internal string Source; // the column's name in the stored table, null when it is its own name
        public string Name { get; internal set; }
        public VistaDBType Type { get; internal set; }
        public Type SystemType => Type == VistaDBType.Unknown ? typeof(object) : clrTypes[(int)Type];
        public int MaxLength { get; internal set; }
        public int CodePage { get; internal set; }
        public bool AllowNull { get; internal set; } = true;
        public bool ReadOnly { get; internal set; }
        public bool Encrypted { get; internal set; }
        public bool Packed { get; internal set; }
        public bool ExtendedType => Type == VistaDBType.Text || Type == VistaDBType.NText || Type == VistaDBType.Image;
        public string Caption { get; internal set; }
        public string Description { get; internal set; }
        public object Value => Owner.DefaultValues[Name]?.Expression;
        internal bool IsText => Type >= VistaDBType.Char && Type <= VistaDBType.NText;
    }

    internal sealed class Identity : IVistaDBIdentityInformation
    {
        public string ColumnName { get; internal set; }
        public string SeedValue { get; internal set; }
        public string StepExpression { get; internal set; }
    }

    internal sealed class DefaultValue : IVistaDBDefaultValueInformation
    {
        public string ColumnName { get; internal set; }
        public string Expression { get; internal set; }
        public bool UseInUpdate { get; internal set; }
        public string Description { get; internal set; }
    }

    internal sealed class KeyColumn : IVistaDBKeyColumn
    {
        public int RowIndex { get; internal set; }
        public bool Descending { get; internal set; }
        internal string Name;
    }

    internal sealed class Index : IVistaDBIndexInformation
    {
        internal Schema Owner;
        public string Name { get; internal set; }
        public string KeyExpression { get; internal set; }
        public bool Primary { get; internal set; }
        public bool Unique { get; internal set; }
        public bool FullTextSearch { get; internal set; }
        public bool FKConstraint { get; internal set; }

        // "a; b DESC" (or with commas, brackets) -> key columns of the owner schema
        public IVistaDBKeyColumn[] KeyStructure => Keys.ConvertAll(k => (IVistaDBKeyColumn)k).ToArray();

        internal List<KeyColumn> Keys
        {
            get
            {
                List<KeyColumn> keys = new List<KeyColumn>();
                foreach (string part in KeyExpression.Split(';', ','))
                {
                    string s = part.Trim();
                    bool desc = s.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase);
                    if (desc || s.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
                        s = s.Substring(0, s.LastIndexOf(' ')).Trim();
                    s = Schema.Unquote(s);
                    if (s.Length > 0)
                        keys.Add(new KeyColumn { Name = s, Descending = desc, RowIndex = Owner.IndexOf(s) });
                }
                return keys;
            }
        }
    }

    internal sealed class Constraint : IVistaDBConstraintInformation
    {
        public string Name { get; internal set; }
        public string Expression { get; internal set; }
        public string Description { get; internal set; }
        public bool AffectsInsertion { get; internal set; }
        public bool AffectsUpdate { get; internal set; }
        public bool AffectsDelete { get; internal set; }
    }

    internal sealed class Relationship : IVistaDBRelationshipInformation
    {
        public string Name { get; internal set; }
        public string ForeignTable { get; internal set; }
        public string ForeignKey { get; internal set; }
        public string PrimaryTable { get; internal set; }
        public VistaDBReferentialIntegrity UpdateIntegrity { get; internal set; }
        public VistaDBReferentialIntegrity DeleteIntegrity { get; internal set; }
        public string Description { get; internal set; }
    }

    internal sealed class Schema : IVistaDBTableSchema
    {
        internal readonly List<Column> Columns = new List<Column>();
        private readonly IdentityCollection identities = new IdentityCollection();
        private readonly DefaultValueCollection defaults = new DefaultValueCollection();
        private readonly IndexCollection indexes = new IndexCollection();
        private readonly ConstraintCollection constraints = new ConstraintCollection();
        private readonly RelationshipCollection foreignKeys = new RelationshipCollection();

        internal Schema(string name) { Name = name; }

        public string Name { get; set; }
        public string Description { get; set; }
        public int ColumnCount => Columns.Count;
        public IVistaDBColumnAttributes this[int index] => Columns[index];
        public IVistaDBColumnAttributes this[string name] { get { int i = IndexOf(name); return i < 0 ? null : Columns[i]; } }
        public IVistaDBIdentityCollection Identities => identities;
        public IVistaDBDefaultValueCollection DefaultValues => defaults;
        public IVistaDBIndexCollection Indexes => indexes;
        public IVistaDBConstraintCollection Constraints => constraints;
        public IVistaDBRelationshipCollection ForeignKeys => foreignKeys;
        public IEnumerator<IVistaDBColumnAttributes> GetEnumerator() => Columns.ConvertAll(c => (IVistaDBColumnAttributes)c).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static string Unquote(string name)
        {
            name = name.Trim();
            if (name.Length > 1 && name[0] == '[' && name[name.Length - 1] == ']')
                return name.Substring(1, name.Length - 2).Replace("]]", "]");
            if (name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"')
                return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
            return name;
        }

        internal int IndexOf(string name) => Columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        internal Column Get(string name)
        {
            int i = IndexOf(name);
            if (i < 0)
                throw new VistaDBException(130, "Column not found: " + name);
            return Columns[i];
        }

        public IVistaDBColumnAttributes AddColumn(string name, VistaDBType type, int maxLength, int codePage)
        {
            if (IndexOf(name) >= 0)
                throw new VistaDBException(131, "Column already exists: " + name);
            Column column = new Column { Owner = this, Name = name, Type = type, MaxLength = maxLength, CodePage = codePage };
            Columns.Add(column);
            return column;
        }

        public void DefineColumnAttributes(string name, bool allowNull, bool readOnly, bool encrypted, bool packed, string caption, string description)
        {
            Column c = Get(name);
            c.AllowNull = allowNull;
            c.ReadOnly = readOnly;
            c.Encrypted = encrypted;
            c.Packed = packed;
            c.Caption = caption;
            c.Description = description;
        }

        public void DefineDefaultValue(string columnName, string expression, bool useInUpdate, string description)
        {
            defaults.Set(new DefaultValue { ColumnName = Get(columnName).Name, Expression = expression, UseInUpdate = useInUpdate, Description = description });
        }

        public void DefineIdentity(string columnName, string seedValue, string stepExpression)
        {
            identities.Set(new Identity { ColumnName = Get(columnName).Name, SeedValue = seedValue, StepExpression = stepExpression });
        }

        public void DefineIndex(string name, string keyExpression, bool primary, bool unique)
        {
            NewKey(name, keyExpression, false);
            if (primary && indexes.Items.Exists(i => i.Primary && !string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new VistaDBException(131, "Table " + Name + " already has a primary key");
            SetIndex(name, keyExpression, primary, unique, false);
        }

        public void DefineFullTextIndex(string name, string keyExpression)
        {
            NewKey(name, keyExpression, false);
            if (new Index { Owner = this, KeyExpression = keyExpression }.Keys.Exists(k => !Get(k.Name).IsText)
                || indexes.Items.Exists(i => i.FullTextSearch && !string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new VistaDBException(140, "A full-text index takes text columns only, one index a table");
            SetIndex(name, keyExpression, false, false, false).FullTextSearch = true;
        }

        // a key must name columns; an index and a foreign key of the same name are one object
        private void NewKey(string name, string keyExpression, bool fk)
        {
            if (string.IsNullOrWhiteSpace(keyExpression))
                throw new VistaDBException(140, "The key of " + name + " has no columns");
            if (fk ? indexes[name] != null && foreignKeys[name] == null : foreignKeys[name] != null)
                throw new VistaDBException(131, (fk ? "Index" : "Foreign key") + " already exists: " + name);
        }

        internal Index SetIndex(string name, string keyExpression, bool primary, bool unique, bool fk)
        {
            Index index = new Index { Owner = this, Name = name, KeyExpression = keyExpression, Primary = primary, Unique = unique || primary, FKConstraint = fk };
            foreach (KeyColumn k in index.Keys)
                Get(k.Name);
            indexes.Set(index);
            return index;
        }

        public void DefineConstraint(string name, string expression, string description, bool insertion, bool update, bool delete)
        {
            constraints.Set(new Constraint { Name = name, Expression = expression, Description = description, AffectsInsertion = insertion, AffectsUpdate = update, AffectsDelete = delete });
        }

        public void DefineForeignKey(string name, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description)
        {
            NewKey(name, foreignKey, true);
            SetIndex(name, foreignKey, false, false, true);
            foreignKeys.Set(new Relationship { Name = name, ForeignTable = Name, ForeignKey = foreignKey, PrimaryTable = primaryTable, UpdateIntegrity = updateIntegrity, DeleteIntegrity = deleteIntegrity, Description = description });
        }

        public void DropIndex(string name)
        {
            if (Indexes[name] == null)
                throw new VistaDBException(130, "Index not found: " + name);
            if (foreignKeys[name] != null)
                throw new VistaDBException(140, "Index " + name + " belongs to a foreign key");
            indexes.Remove(name);
        }

        public void DropConstraint(string name)
        {
            if (constraints[name] == null)
                throw new VistaDBException(130, "Constraint not found: " + name);
            constraints.Remove(name);
        }

        public void DropForeignKey(string name)
        {
            if (foreignKeys[name] == null)
                throw new VistaDBException(130, "Foreign key not found: " + name);
            foreignKeys.Remove(name);
            indexes.Remove(name);
        }

        public void DropColumn(string name)
        {
            Column c = Get(name);
            Columns.Remove(c);
            identities.Remove(c.Name);
            defaults.Remove(c.Name);
            foreach (Index index in indexes.Items.ToArray())
                if (index.Keys.Exists(k => k.RowIndex < 0))
                {
                    indexes.Remove(index.Name);
                    foreignKeys.Remove(index.Name);
                }
        }

        public void DropIdentity(string columnName) => identities.Remove(Get(columnName).Name);

        public void DropDefaultValue(string columnName) => defaults.Remove(Get(columnName).Name);
    }
}
