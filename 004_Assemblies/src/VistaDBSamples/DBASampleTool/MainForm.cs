/*
 * The main window of a database administration sample. It opens or creates a database through a
 * DDA object, mirrors the database's objects in a tree, and shows the selected object's
 * properties, a stored-code box or a child form in the right-hand pane. Creating or opening first
 * closes the current database; on success DatabaseOpened records the file, builds the whole tree
 * through FillTreeViewNode and selects the root. A tree node's Name, one of the Key constants, is
 * what refresh, the menus and the toolbar decide by. currentTableSchema caches the schema of the
 * table above the selection, and settings keep the window bounds, access mode and recent files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Extra;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Diagnostic;
using VistaDB.Provider;
using Settings = DBASampleTool.Properties.Settings;

namespace DBASampleTool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Caption with no database open. DatabaseOpened appends " - " and the file path, and the
        /// About box shows it with the product version.
        /// </summary>
        public const string WindowTitle = "VistaDB DBA Sample Tool";

        #region Tree node names

        /// <summary>
        /// Each Key is stored as a tree node's Name by AddNode and tested by FindParent,
        /// cmRefresh_Click and the menu updates. Some keys serve two places: KeyTriggers names both
        /// a table's and an assembly's trigger list, and KeyRel names both foreign keys and
        /// relationships.
        /// </summary>
        internal const string KeyDb = "Database";
        internal const string KeySQL = "SQL";
        internal const string KeyTbls = "Tables";
        internal const string KeyTbl = "Table";
        internal const string KeyColumns = "Columns";
        internal const string KeyColumn = "Column";
        internal const string KeyIdxs = "Indexes";
        internal const string KeyIdx = "Index";
        internal const string KeyConstrs = "Constraints";
        internal const string KeyConstr = "Constraint";
        internal const string KeyFKeys = "ForeignKeys";
        internal const string KeyData = "Data";
        internal const string KeyTriggers = "Triggers";
        internal const string KeyTrigger = "Trigger";
        internal const string KeyViews = "Views";
        internal const string KeyView = "View";
        internal const string KeyViewColumns = "ViewColumns";
        internal const string KeyViewCol = "ViewColumn";
        internal const string KeyViewData = "ViewData";
        internal const string KeyRels = "Relationships";
        internal const string KeyRel = "Relationship";
        internal const string KeyProgrammability = "Programmability";
        internal const string KeyAssms = "Assemblies";
        internal const string KeyAss = "Assembly";
        internal const string KeyProcs = "ClrProcs";
        internal const string KeyProc = "ClrProc";
        internal const string KeyStoredProcs = "StoredProcs";
        internal const string KeyStoredProc = "StoredProc";
        internal const string KeyUdfs = "Udfs";
        internal const string KeyUdf = "Udf";
        internal const string KeyProcParameters = "Parameters";
        internal const string KeyParameter = "Parameter";

        // the nodes whose children FillTreeViewNode fills
        private static readonly string[] parentKeys =
        {
            KeyDb, KeyTbls, KeyTbl, KeyColumns, KeyIdxs, KeyConstrs, KeyFKeys, KeyTriggers, KeyViews, KeyView, KeyViewColumns,
            KeyRels, KeyProgrammability, KeyAssms, KeyAss, KeyProcs, KeyStoredProcs, KeyStoredProc, KeyUdfs, KeyUdf, KeyProcParameters
        };
        /// <summary>
        /// Parallel to parentKeys: the type at each index is the one FillTreeViewNode fills under a
        /// node with the key at the same index. Both arrays have 21 entries and must keep the same
        /// order.
        /// </summary>
        private static readonly TypeOfInfo[] parentTypes =
        {
            TypeOfInfo.Database, TypeOfInfo.Tables, TypeOfInfo.Table, TypeOfInfo.Columns, TypeOfInfo.Indexes, TypeOfInfo.Constraints,
            TypeOfInfo.ForeignKeys, TypeOfInfo.Triggers, TypeOfInfo.Views, TypeOfInfo.View, TypeOfInfo.ViewColumns, TypeOfInfo.Relationships,
            TypeOfInfo.Programmability, TypeOfInfo.Assemblies, TypeOfInfo.Assembly, TypeOfInfo.ClrProcs, TypeOfInfo.StoredProcs,
            TypeOfInfo.StoredProc, TypeOfInfo.Udfs, TypeOfInfo.Udf, TypeOfInfo.StoredProcParams
        };

        #endregion

        #region Data

        /// <summary>
        /// Opened by the first create or open and reused for every later database;
        /// MainForm_FormClosing disposes it.
        /// </summary>
        private IVistaDBDDA dda;
        /// <summary>
        /// Null while no database is open; CloseDatabase closes it and sets it back to null.
        /// </summary>
        internal IVistaDBDatabase database;
        /// <summary>
        /// Path of the open database, null when none is open; the open dialog proposes it as its
        /// starting file.
        /// </summary>
        internal string fileName;
        /// <summary>
        /// Schema of the table last read by LoadTableSchema, which the column, index and constraint
        /// views read; CloseDatabase resets it to null.
        /// </summary>
        internal IVistaDBTableSchema currentTableSchema;
        /// <summary>
        /// Kind of information last shown; ShowInfoGrid compares the new kind with it to decide
        /// whether the list view's columns are rebuilt.
        /// </summary>
        internal TypeOfInfo currentInfo = TypeOfInfo.Database;
        /// <summary>
        /// Open child forms keyed by their title; CloseChildForm removes an entry, and
        /// CloseDatabase closes and clears them all.
        /// </summary>
        internal readonly Hashtable childForms = new Hashtable();
        /// <summary>
        /// Made by PrepareTextBox to show stored code inside the list view, and disposed, not
        /// hidden, by HideSqlTextBox.
        /// </summary>
        internal TextBox sqlTextBox;
        private bool copySchemaFlag;
        private bool listViewReady = true;
        internal TableObjectsManagerForm tableObjectsManagerForm;

        #endregion

        public MainForm()
        {
            InitializeComponent();
            Text = WindowTitle;
            // BringToFront puts the fill-docked split container at the front of the z-order, so it
            // is laid out last and takes only the space the other docked controls leave.
            mainSplitContainer.Dock = DockStyle.Fill;
            mainSplitContainer.BringToFront();
            // Saved bounds are used only when they have a size, so an unset setting, an empty
            // rectangle, keeps the designer's bounds.
            Rectangle bounds = Settings.Default.WindowBounds;
            if (bounds.Width > 0 && bounds.Height > 0)
                Bounds = bounds;

            tableObjectsManagerForm = new TableObjectsManagerForm(this);
            // One drop-down item per value of the open-mode enum. Each is tagged with its mode so
            // accessModeItem_Click and the AccessMode setter can match it.
            foreach (VistaDBDatabaseOpenMode mode in Enum.GetValues(typeof(VistaDBDatabaseOpenMode)))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(mode.ToString());
                item.Tag = mode;
                item.Click += new EventHandler(accessModeItem_Click);
                toolStripDropDownButtonAccessMode.DropDownItems.Add(item);
            }
            // Assigning the saved mode runs the setter, which checks the matching item and sets
            // the button text; this must come after the items are added.
            AccessMode = Settings.Default.AccessMode;
            FillRecentDatabases();
            // No database is open yet, so this disables the database commands and hides the tree's
            // context menu items except New Database.
            OnSelectedNode(true);
        }

        #region Properties

        /// <summary>
        /// True when the database is open in a read-only access mode.
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// True when the open database is protected by a password.
        /// </summary>
        public bool IsDbEncrypted { get; private set; }

        /// <summary>
        /// The mode in which databases are opened; chosen in the toolbar's Access Mode drop-down.
        /// </summary>
        public VistaDBDatabaseOpenMode AccessMode
        {
            // The setting is the only store of the mode, so a change persists when
            // MainForm_FormClosing saves the settings.
            get { return Settings.Default.AccessMode; }
            set
            {
                Settings.Default.AccessMode = value;
                // Compares the boxed mode with each item's Tag by value, so only the item tagged
                // with the chosen mode stays checked.
                foreach (ToolStripMenuItem item in toolStripDropDownButtonAccessMode.DropDownItems)
                    item.Checked = value.Equals(item.Tag);
                toolStripDropDownButtonAccessMode.Text = value.ToString();
            }
        }

        private void accessModeItem_Click(object sender, EventArgs e)
        {
            // The Tag was set to the item's mode in the constructor.
            AccessMode = (VistaDBDatabaseOpenMode)((ToolStripItem)sender).Tag;
        }

        internal static bool IsReadOnlyMode(VistaDBDatabaseOpenMode mode)
        {
            // True for the three read-only modes. Only OpenDatabase passes this on; a database
            // just created is treated as writable.
            return mode == VistaDBDatabaseOpenMode.ExclusiveReadOnly || mode == VistaDBDatabaseOpenMode.NonexclusiveReadOnly
                || mode == VistaDBDatabaseOpenMode.SharedReadOnly;
        }

        #endregion

        #region Creating, opening and closing a database

        private void NewDatabase()
        {
            using (NewDatabaseForm form = new NewDatabaseForm())
            {
                // Cancelling the dialog leaves the current database open; only accepted values
                // reach CreateDatabase, which closes it.
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                CreateDatabase(form.FileName, form.Password, form.PageSize, form.Lcid, form.CaseSensitive, form.Description);
            }
        }

        public bool CreateDatabase(string file, string password, int pageSize, int lcid, bool caseSensitive, string description)
        {
            // Closing first means a failed create leaves no database open, not the previous one.
            CloseDatabase();
            try
            {
                // The DDA object is opened on first need and then reused.
                if (dda == null)
                    dda = VistaDBEngine.Connections.OpenDDA();
                database = dda.CreateDatabase(file, password, pageSize, lcid, caseSensitive, description);
            }
            catch (VistaDBException ex)
            {
                // The engine's error is shown and false returned; the window stays as
                // CloseDatabase left it.
                VistaDBErrorBox.Show(ex, "Create Database");
                return false;
            }
            // A created database is writable. It counts as encrypted when a non-empty password was
            // given.
            DatabaseOpened(file, false, !string.IsNullOrEmpty(password));
            return true;
        }

        private void OpenDatabase()
        {
            // The filter holds both extensions in one entry, and AskFile adds an all-files entry.
            // The current file, if any, sets the dialog's folder.
            string file = ChildForm.AskOpenFile(this, "VistaDB databases (*.vdb6;*.vdb5)|*.vdb6;*.vdb5", fileName);
            if (file != null)
                OpenDatabase(file, null);
        }

        /// <summary>
        /// Opens a database in the chosen access mode; asks for the password when the database has one.
        /// </summary>
        public bool OpenDatabase(string file, string password)
        {
            // Closing first means a failed open leaves no database open.
            CloseDatabase();
            try
            {
                if (dda == null)
                    dda = VistaDBEngine.Connections.OpenDDA();
                // Opened in the mode chosen in the toolbar; password is null on the first try.
                database = dda.OpenDatabase(file, AccessMode, password);
            }
            catch (VistaDBException ex)
            {
                // When the error carries code 116 and no password was given yet, the user is asked
                // for one and the open is retried once. Cancelling the prompt returns false with
                // no error box. A retry that fails again reaches the error box, because password
                // is then not null.
                if (ex.Contains(116) && password == null)
                {
                    password = InputForm.Ask(this, "Open Database", "Password of " + System.IO.Path.GetFileName(file) + ":", string.Empty, true);
                    return password != null && OpenDatabase(file, password);
                }
                VistaDBErrorBox.Show(ex, "Open Database");
                return false;
            }
            // ReadOnly follows the mode in use at opening time; choosing another mode later
            // changes nothing until the next open.
            DatabaseOpened(file, IsReadOnlyMode(AccessMode), !string.IsNullOrEmpty(password));
            return true;
        }

        /// <summary>
        /// Called only after a successful create or open. CloseDatabase has already cleared the
        /// tree, so the root added here is its only top node.
        /// </summary>
        private void DatabaseOpened(string file, bool readOnly, bool encrypted)
        {
            fileName = file;
            ReadOnly = readOnly;
            IsDbEncrypted = encrypted;
            Text = WindowTitle + " - " + file;
            // Moves this file to the top of the recent list and rebuilds both recent-file menus.
            AddRecentDatabase(file);

            // The root shows just the file name; KeyDb is the name refresh and the menus look for.
            TreeNode root = new TreeNode(System.IO.Path.GetFileName(file), 1, 1);
            root.Name = KeyDb;
            mainTreeView.Nodes.Add(root);
            // Builds the whole tree now, recursively: every table's columns, indexes, constraints,
            // foreign keys and triggers are read here, not on expanding.
            FillTreeViewNode(TypeOfInfo.Database, root);
            root.Expand();
            // Makes the root the node that the menus and the right-hand pane follow.
            mainTreeView.SelectedNode = root;
        }

        public void CloseDatabase()
        {
            // Loops over a copy of the values. Closing a child form can call CloseChildForm, which
            // removes it from childForms, and changing a Hashtable while enumerating it throws.
            foreach (Form form in new ArrayList(childForms.Values))
                form.Close();
            // Clears any entries that closing their forms did not remove.
            childForms.Clear();
            HideSqlTextBox();
            mainTreeView.Nodes.Clear();
            listViewMain.Items.Clear();
            // Hides every pane on the right, the list view included, until ShowPane shows one
            // again.
            foreach (Control control in mainSplitContainer.Panel2.Controls)
                control.Visible = false;
            currentTableSchema = null;
            currentInfo = TypeOfInfo.Database;

            if (database != null)
            {
                // A close failing with a VistaDBException is reported, and the field is still set
                // to null afterwards.
                try
                {
                    database.Close();
                }
                catch (VistaDBException ex)
                {
                    VistaDBErrorBox.Show(ex, "Close Database");
                }
                database = null;
            }
            fileName = null;
            ReadOnly = false;
            IsDbEncrypted = false;
            Text = WindowTitle;
            // Disables the database commands, as in the constructor.
            OnSelectedNode(true);
        }

        #endregion

        #region Recent databases

        private void AddRecentDatabase(string file)
        {
            // The setting is null until the first file is added.
            StringCollection recent = Settings.Default.RecentDatabases;
            if (recent == null)
                recent = new StringCollection();
            // Most recent first, no repeats, at most ten. Reopening the third of ten files moves
            // it to the top; opening an eleventh new file drops the oldest. Remove matches the
            // exact string, so two spellings of one path make two entries.
            recent.Remove(file);
            recent.Insert(0, file);
            while (recent.Count > 10)
                recent.RemoveAt(recent.Count - 1);
            // Assigning it back stores the new collection the first time, when the setting was
            // null.
            Settings.Default.RecentDatabases = recent;
            FillRecentDatabases();
        }

        internal void FillRecentDatabases()
        {
            // Both lists are rebuilt from scratch, so each shows the current setting with no stale
            // entries.
            ReopenDBMenuItem.DropDownItems.Clear();
            toolStripSplitButtonOpen.DropDownItems.Clear();
            StringCollection recent = Settings.Default.RecentDatabases;
            if (recent != null)
            {
                foreach (string file in recent)
                {
                    // Each entry's text is the full path that ReopenDatabase opens.
                    ReopenDBMenuItem.DropDownItems.Add(file, null, ReopenDatabase);
                    toolStripSplitButtonOpen.DropDownItems.Add(file, null, ReopenDatabase);
                }
            }
            // Only the menu item is disabled when the list is empty; the split button's own click
            // still opens the file dialog.
            ReopenDBMenuItem.Enabled = ReopenDBMenuItem.DropDownItems.Count > 0;
        }

        private void ReopenDatabase(object sender, EventArgs e)
        {
            // No password is passed, so a protected file prompts for one as in OpenDatabase.
            OpenDatabase(((ToolStripItem)sender).Text, null);
        }

        #endregion

        #region Tree

        private static TreeNode AddNode(TreeNode parent, string text, string key, int image)
        {
            // The key becomes the node's Name, and the same image index is used whether or not the
            // node is selected.
            return parent.Nodes.Add(key, text, image, image);
        }

        private static TreeNode FindParent(TreeNode node, string key)
        {
            // Starts at the node itself, so a node with the key returns itself. From a column node
            // it goes up through Columns to the table node. Returns null for a null node or when
            // no ancestor has the key.
            while (node != null && node.Name != key)
                node = node.Parent;
            return node;
        }

        /// <summary>
        /// Fills the children of a node with the database objects it stands for; a table's lists read the table's
        /// schema once (tableSchema), or on their own when filled alone.
        /// </summary>
        public void FillTreeViewNode(TypeOfInfo type, TreeNode node)
        {
            // Called without a schema, so a table's lists read their own schema, as when refresh
            // refills one of them.
            FillTreeViewNode(type, node, null);
        }

        private void FillTreeViewNode(TypeOfInfo type, TreeNode node, IVistaDBTableSchema tableSchema)
        {
            try
            {
                // A table's list filled on its own reads the schema here. Its node's parent is the
                // table node, whose text is the table name.
                if (tableSchema == null && (type == TypeOfInfo.Columns || type == TypeOfInfo.Indexes || type == TypeOfInfo.Constraints || type == TypeOfInfo.ForeignKeys))
                    tableSchema = database.TableSchema(node.Parent.Text);
                switch (type)
                {
                    case TypeOfInfo.Database:
                        // The SQL node gets no children, and it is not in parentKeys, so refresh
                        // does not refill it.
                        AddNode(node, "SQL", KeySQL, 12);
                        FillTreeViewNode(TypeOfInfo.Tables, AddNode(node, "Tables", KeyTbls, 2));
                        FillTreeViewNode(TypeOfInfo.Views, AddNode(node, "Views", KeyViews, 2));
                        FillTreeViewNode(TypeOfInfo.Relationships, AddNode(node, "Relationships", KeyRels, 2));
                        FillTreeViewNode(TypeOfInfo.Programmability, AddNode(node, "Programmability", KeyProgrammability, 2));
                        break;
                    case TypeOfInfo.Tables:
                        List<string> tables = new List<string>(database.GetTableNames());
                        // Sorted with the database's own comparison, the same one
                        // GetAlphaBetickalNodePosition uses, so later insertions keep the order.
                        tables.Sort(new Comparison<string>(NameComparison));
                        foreach (string table in tables)
                            FillTreeViewNode(TypeOfInfo.Table, AddNode(node, table, KeyTbl, 5));
                        break;
                    case TypeOfInfo.Table:
                        // A table reads its schema once and hands it to its four lists, so they do
                        // not each read it again.
                        tableSchema = database.TableSchema(node.Text);
                        FillTreeViewNode(TypeOfInfo.Columns, AddNode(node, "Columns", KeyColumns, 2), tableSchema);
                        FillTreeViewNode(TypeOfInfo.Indexes, AddNode(node, "Indexes", KeyIdxs, 2), tableSchema);
                        FillTreeViewNode(TypeOfInfo.Constraints, AddNode(node, "Constraints", KeyConstrs, 2), tableSchema);
                        FillTreeViewNode(TypeOfInfo.ForeignKeys, AddNode(node, "Foreign Keys", KeyFKeys, 2), tableSchema);
                        // Data is a leaf node with nothing to fill.
                        AddNode(node, "Data", KeyData, 5);
                        // Triggers come from the database's trigger list, so no schema is passed.
                        FillTreeViewNode(TypeOfInfo.Triggers, AddNode(node, "Triggers", KeyTriggers, 2));
                        break;
                    case TypeOfInfo.Columns:
                        for (int i = 0; i < tableSchema.ColumnCount; i++)
                            AddNode(node, tableSchema[i].Name, KeyColumn, 0);
                        break;
                    case TypeOfInfo.Indexes:
                        foreach (IVistaDBIndexInformation index in tableSchema.Indexes.Values)
                            AddNode(node, index.Name, KeyIdx, index.Primary ? 4 : index.Unique ? 6 : 3);
                        break;
                    case TypeOfInfo.Constraints:
                        foreach (IVistaDBConstraintInformation constraint in tableSchema.Constraints.Values)
                            AddNode(node, constraint.Name, KeyConstr, 7);
                        break;
                    case TypeOfInfo.ForeignKeys:
                        foreach (IVistaDBRelationshipInformation foreignKey in tableSchema.ForeignKeys.Values)
                            AddNode(node, foreignKey.Name, KeyRel, 8);
                        break;
                    case TypeOfInfo.Triggers:
                        // One Triggers case serves both places. Under a table it matches a
                        // trigger's table name, and under an assembly its assembly name, against
                        // the text of the node's parent.
                        bool ofTable = node.Parent.Name == KeyTbl;
                        foreach (IVistaDBClrTriggerInformation trigger in database.GetClrTriggers())
                        {
                            string owner = ofTable ? trigger.TableName : trigger.AssemblyName;
                            if (NameComparison(owner, node.Parent.Text) == 0)
                                AddNode(node, trigger.Name, KeyTrigger, 14);
                        }
                        break;
                    case TypeOfInfo.Views:
                        // Called here without a view name, and below with one view's name for that
                        // view's columns; each view is filled with its columns at once.
                        foreach (DataRow row in LoadViewsInformation(null, false).Rows)
                            FillTreeViewNode(TypeOfInfo.View, AddNode(node, row["VIEW_NAME"].ToString(), KeyView, 9));
                        break;
                    case TypeOfInfo.View:
                        FillTreeViewNode(TypeOfInfo.ViewColumns, AddNode(node, "Columns", KeyViewColumns, 2));
                        AddNode(node, "Data", KeyViewData, 9);
                        break;
                    case TypeOfInfo.ViewColumns:
                        // node.Parent is the view node, whose text is the view's name.
                        foreach (DataRow row in LoadViewsInformation(node.Parent.Text, false).Rows)
                            AddNode(node, row["COLUMN_NAME"].ToString(), KeyViewCol, 0);
                        break;
                    case TypeOfInfo.Relationships:
                        foreach (IVistaDBRelationshipInformation relation in database.Relationships.Values)
                            AddNode(node, relation.Name, KeyRel, 8);
                        break;
                    case TypeOfInfo.Programmability:
                        FillTreeViewNode(TypeOfInfo.Assemblies, AddNode(node, "Assemblies", KeyAssms, 2));
                        FillTreeViewNode(TypeOfInfo.StoredProcs, AddNode(node, "Stored Procedures", KeyStoredProcs, 2));
                        FillTreeViewNode(TypeOfInfo.Udfs, AddNode(node, "UDF Functions", KeyUdfs, 2));
                        break;
                    case TypeOfInfo.Assemblies:
                        foreach (IVistaDBAssemblyInformation assembly in database.GetAssemblies())
                            FillTreeViewNode(TypeOfInfo.Assembly, AddNode(node, assembly.Name, KeyAss, 10));
                        break;
                    case TypeOfInfo.Assembly:
                        // An assembly gets its own CLR procedures and CLR triggers, filtered by
                        // the assembly's name in the cases below.
                        FillTreeViewNode(TypeOfInfo.ClrProcs, AddNode(node, "CLR Procedures", KeyProcs, 2));
                        FillTreeViewNode(TypeOfInfo.Triggers, AddNode(node, "CLR Triggers", KeyTriggers, 2));
                        break;
                    case TypeOfInfo.ClrProcs:
                        foreach (IVistaDBClrProcedureInformation proc in database.GetClrProcedures())
                        {
                            // Only procedures whose assembly name matches the assembly node's text
                            // are added.
                            if (NameComparison(proc.AssemblyName, node.Parent.Text) == 0)
                                AddNode(node, proc.Name, KeyProc, 11);
                        }
                        break;
                    case TypeOfInfo.StoredProcs:
                    case TypeOfInfo.Udfs:
                        // Stored procedures and UDFs share this case; only the child nodes' key
                        // differs, and that key later tells the parameter list which kind to read.
                        bool procedures = type == TypeOfInfo.StoredProcs;
                        foreach (string name in EnumStoredCode(procedures))
                            FillTreeViewNode(TypeOfInfo.StoredProc, AddNode(node, name, procedures ? KeyStoredProc : KeyUdf, 11));
                        break;
                    case TypeOfInfo.StoredProc:
                    case TypeOfInfo.Udf:
                        FillTreeViewNode(TypeOfInfo.StoredProcParams, AddNode(node, "Parameters", KeyProcParameters, 2));
                        break;
                    case TypeOfInfo.StoredProcParams:
                        // The parent's key, KeyStoredProc or KeyUdf, chooses whether procedure or
                        // UDF parameters are read.
                        foreach (string name in EnumStoredObjectParams(node.Parent.Text, node.Parent.Name == KeyStoredProc))
                            AddNode(node, name, KeyParameter, 15);
                        break;
                }
            }
            catch (VistaDBException ex)
            {
                // A metadata error ends only this call. Callers higher up the recursion go on with
                // their next nodes, so the rest of the tree still fills.
                VistaDBErrorBox.Show(ex, "Load metadata from database");
            }
        }

        internal int NameComparison(string x, string y)
        {
            // Compares names as the database does: without regard to case unless the database is
            // case-sensitive, and in its culture. With a case-insensitive database, "orders" and
            // "Orders" compare equal. Needs an open database.
            return string.Compare(x, y, !database.CaseSensitive, database.Culture);
        }

        public TreeNode GetNodeByText(TreeNodeCollection nodes, string text, CultureInfo culture)
        {
            foreach (TreeNode node in nodes)
            {
                // Linear search of one tree level; returns the first node whose text equals the
                // given text by NameComparison.
                if (NameComparison(node.Text, text) == 0)
                    return node;
            }
            return null;
        }

        public int GetAlphaBetickalNodePosition(TreeNodeCollection nodes, string text, CultureInfo culture)
        {
            int position = 0;
            // Counts the leading nodes that compare lower, giving the index that keeps a sorted
            // level sorted. With nodes A, C, E and text D it stops at E and returns 2. An equal
            // name stops the count too, so a new node goes before it.
            while (position < nodes.Count && NameComparison(nodes[position].Text, text) < 0)
                position++;
            return position;
        }

        /// <summary>
        /// Reads a table's schema into currentTableSchema (again when reload is set).
        /// </summary>
        public IVistaDBTableSchema LoadTableSchema(string tableName, bool reload)
        {
            // With no database or no name, the cached schema, possibly null, is returned
            // unchanged.
            if (database == null || tableName == null)
                return currentTableSchema;
            // Reads again when asked to, when nothing is cached, or when another table is named.
            // The same name by NameComparison reuses the cache.
            if (reload || currentTableSchema == null || NameComparison(currentTableSchema.Name, tableName) != 0)
                currentTableSchema = database.TableSchema(tableName);
            return currentTableSchema;
        }

        private void mainTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Finds the table containing the node about to be selected, if any, so its schema is
            // in currentTableSchema before the pane for the node is shown.
            TreeNode table = FindParent(e.Node, KeyTbl);
            try
            {
                if (table != null)
                    LoadTableSchema(table.Text, false);
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Load Table Schema");
                // A schema read error cancels the selection, so the previous node stays selected.
                e.Cancel = true;
            }
        }

        private void mainTreeView_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button matters: it selects the node under the pointer before the
            // context menu is updated, because the menu follows the selected node.
            if (e.Button != MouseButtons.Right)
                return;
            TreeNode node = mainTreeView.GetNodeAt(e.Location);
            // A click on empty space keeps the old selection.
            if (node != null)
                mainTreeView.SelectedNode = node;
            UpdateContextMenuItems();
        }

        private void cmRefresh_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            if (database == null || node == null)
                return;
            TreeNode table = FindParent(node, KeyTbl);
            // Forces the table's schema to be read again, so both the refilled nodes and the pane
            // see changes.
            if (table != null)
                LoadTableSchema(table.Text, true);
            // Only nodes listed in parentKeys are refilled; for a leaf such as a column, the pane
            // is just shown again.
            int parent = Array.IndexOf(parentKeys, node.Name);
            if (parent >= 0)
            {
                bool expanded = node.IsExpanded;
                // Clearing the children collapses the node, so its expanded state is saved before
                // and restored after.
                node.Nodes.Clear();
                FillTreeViewNode(parentTypes[parent], node);
                if (expanded)
                    node.Expand();
            }
            // Runs the selection handler directly, with null event arguments, to show the
            // refreshed pane.
            mainTreeView_AfterSelect(mainTreeView, null);
        }

        #endregion

        #region Right-hand pane

        /// <summary>
        /// Shows one pane (the list view, the query window, a data grid or a form) in the right-hand part of the window.
        /// </summary>
        internal void ShowPane(Control pane)
        {
            Form form = pane as Form;
            // A top-level form cannot be placed inside a panel, so it becomes a borderless child
            // control first.
            if (form != null && form.TopLevel)
            {
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
            }
            // A pane is added to the panel only once; later calls just switch which pane is
            // visible.
            if (pane.Parent != mainSplitContainer.Panel2)
            {
                pane.Dock = DockStyle.Fill;
                mainSplitContainer.Panel2.Controls.Add(pane);
            }
            // Every other pane is hidden, so one pane at a time shows.
            foreach (Control control in mainSplitContainer.Panel2.Controls)
            {
                if (control != pane)
                    control.Visible = false;
            }
            pane.Visible = true;
            pane.BringToFront();
        }

        private void HideSqlTextBox()
        {
            // Mono does not paint a list view's child again once it was hidden: PrepareTextBox makes a new one when needed
            if (sqlTextBox != null)
                sqlTextBox.Dispose();
            sqlTextBox = null;
        }

        public void ShowDatabaseInfo()
        {
            // Database information has its own fixed two-column layout, so it sets currentInfo
            // itself instead of going through ShowInfoGrid.
            currentInfo = TypeOfInfo.Database;
            HideSqlTextBox();
            ShowPane(listViewMain);
            listViewMain.CheckBoxes = false;
            listViewMain.LabelEdit = false;
            listViewMain.ContextMenuStrip = null;
            listViewMain.Columns.Clear();
            listViewMain.Columns.Add("Parameter", 150);
            // A width of -2 sizes the last column to fill the rest of the list view.
            listViewMain.Columns.Add("Value", -2);
            GetDatabaseInfo(listViewMain);
        }

        /// <summary>
        /// Shows the properties of the selected node in the list view.
        /// </summary>
        public void ShowInfoGrid(TypeOfInfo info)
        {
            // Columns are rebuilt only when the kind changes: moving from one index to another
            // keeps them. Methods that take updateColumns pass it on to PrepareListView; the
            // others prepare the list with true every time.
            bool updateColumns = info != currentInfo;
            currentInfo = info;
            HideSqlTextBox();
            ShowPane(listViewMain);
            // With no database open, the list view is shown but left as it was.
            if (database == null)
                return;

            switch (info)
            {
                case TypeOfInfo.Tables: GetTablesProperty(); break;
                case TypeOfInfo.Table: GetTableProperty(); break;
                case TypeOfInfo.Columns: GetColumnsInformation(); break;
                case TypeOfInfo.Column: GetColumnProperty(updateColumns); break;
                case TypeOfInfo.Index: GetIndexProperty(updateColumns); break;
                case TypeOfInfo.Constraint: GetConstraintProperty(updateColumns); break;
                case TypeOfInfo.Views: GetViewsInformation(); break;
                case TypeOfInfo.View: GetViewInformation(); break;
                case TypeOfInfo.ViewColumns: GetViewColumnsInformation(); break;
                case TypeOfInfo.ViewColumn: GetViewColumnInformation(updateColumns); break;
                case TypeOfInfo.Relationships: GetRelationshipsInformation(updateColumns); break;
                case TypeOfInfo.Relationship: GetRelationshipInformation(updateColumns); break;
                case TypeOfInfo.Assemblies: GetAssembliesInformation(updateColumns); break;
                case TypeOfInfo.Assembly: GetAssemblyInformation(updateColumns); break;
                case TypeOfInfo.ClrProcs: GetCLRProcsInformation(updateColumns); break;
                case TypeOfInfo.ClrProc: GetCLRProcInformation(updateColumns); break;
                case TypeOfInfo.Triggers: GetTriggersInformation(); break;
                case TypeOfInfo.Trigger: GetTriggerInformation(updateColumns); break;
                case TypeOfInfo.Programmability: GetProgrammabilityInformation(); break;
                case TypeOfInfo.StoredProcs: GetStoredObjectsInformation(true); break;
                case TypeOfInfo.Udfs: GetStoredObjectsInformation(false); break;
                case TypeOfInfo.StoredProc: GetStoredObjectInformation(true); break;
                case TypeOfInfo.Udf: GetStoredObjectInformation(false); break;
                // The selected node's parent, KeyStoredProc or KeyUdf, tells procedure parameters
                // from UDF parameters.
                case TypeOfInfo.StoredProcParams: GetStoredObjParams(updateColumns, mainTreeView.SelectedNode.Parent.Name == KeyStoredProc); break;
                case TypeOfInfo.StoredProcParam: GetStoredProcParam(updateColumns); break;
            }
        }

        #endregion

        #region Information of columns, constraints, view columns, CLR code, triggers, programmability and stored code

        private ListViewItem AddInfoItem(string name, object value, int group)
        {
            // Adds a name and value row into the group at the given index of listViewMain.Groups;
            // a null value shows as an empty cell.
            ListViewItem item = listViewMain.Items.Add(name);
            item.Group = listViewMain.Groups[group];
            item.SubItems.Add(value == null ? string.Empty : value.ToString());
            return item;
        }

        private void GetColumnsInformation()
        {
            PrepareListView(TypeOfInfo.Columns, true);
            // One row per column of the cached schema, which BeforeSelect loaded for the table
            // above the selection.
            foreach (IVistaDBColumnAttributes column in currentTableSchema)
            {
                ListViewItem item = listViewMain.Items.Add(column.Name, 0);
                item.Group = listViewMain.Groups[2];
                item.SubItems.Add(column.Type.ToString());
                item.SubItems.Add(column.MaxLength.ToString());
                item.SubItems.Add(column.SystemType.ToString());
                // A code page of zero or less shows an empty cell; otherwise the name comes from
                // System.Text.Encoding.
                item.SubItems.Add(column.CodePage > 0 ? System.Text.Encoding.GetEncoding(column.CodePage).EncodingName : string.Empty);
                item.SubItems.Add(column.AllowNull ? "Yes" : "No");
                // A column is shown as an identity when the schema's identity list has an entry
                // under its name.
                item.SubItems.Add(currentTableSchema.Identities[column.Name] != null ? "Yes" : "No");
                item.SubItems.Add(column.Encrypted ? "Yes" : "No");
                item.SubItems.Add(column.Caption);
                item.SubItems.Add(column.Description);
            }
        }

        private void GetConstraintProperty(bool updateColumns)
        {
            PrepareListView(TypeOfInfo.Constraint, updateColumns);
            // Looked up by the selected node's text. When none is found, the list stays prepared
            // but empty.
            IVistaDBConstraintInformation constraint = currentTableSchema.Constraints[mainTreeView.SelectedNode.Text];
            if (constraint == null)
                return;
            AddInfoItem("Expression", constraint.Expression, 6);
            AddInfoItem("Check on insert", constraint.AffectsInsertion ? "Yes" : "No", 6);
            AddInfoItem("Check on update", constraint.AffectsUpdate ? "Yes" : "No", 6);
            AddInfoItem("Check on delete", constraint.AffectsDelete ? "Yes" : "No", 6);
            AddInfoItem("Description", constraint.Description, 6);
        }

        private void GetViewColumnsInformation()
        {
            PrepareListView(TypeOfInfo.ViewColumns, true);
            string view = mainTreeView.SelectedNode.Parent.Text;
            DataTable columns = LoadViewsInformation(view, false);
            // the columns' system types, from the schema of the view's rows
            DataTable types = new DataTable();
            // The view's row schema is read only when it has columns. FillSchema reads column
            // types without fetching rows.
            if (columns.Rows.Count > 0)
            {
                using (VistaDBConnection cnn = new VistaDBConnection(database))
                using (VistaDBDataAdapter adapter = new VistaDBDataAdapter("SELECT * FROM [" + view.Replace("]", "]]") + "]", cnn))
                    adapter.FillSchema(types, SchemaType.Source);
            }
            foreach (DataRow row in columns.Rows)
            {
                ListViewItem item = listViewMain.Items.Add(row["COLUMN_NAME"].ToString(), 0);
                item.Group = listViewMain.Groups[2];
                item.SubItems.Add(row["DATA_TYPE_NAME"].ToString());
                item.SubItems.Add(row["COLUMN_SIZE"].ToString());
                // A column missing from the read schema gets an empty system type cell.
                DataColumn data = types.Columns[row["COLUMN_NAME"].ToString()];
                item.SubItems.Add(data == null ? string.Empty : data.DataType.ToString());
                item.SubItems.Add(row["CODE_PAGE"].ToString());
                item.SubItems.Add(Convert.ToBoolean(row["ALLOW_NULL"]) ? "Yes" : "No");
                // A view column is shown as an identity when its IDENTITY_SEED is not empty.
                item.SubItems.Add(string.IsNullOrEmpty(row["IDENTITY_SEED"].ToString()) ? "No" : "Yes");
                item.SubItems.Add(Convert.ToBoolean(row["ENCRYPTED"]) ? "Yes" : "No");
                item.SubItems.Add(row["COLUMN_CAPTION"].ToString());
                item.SubItems.Add(row["COLUMN_DESCRIPTION"].ToString());
            }
        }

        private void GetCLRProcInformation(bool updateColumns)
        {
            PrepareListView(TypeOfInfo.ClrProc, updateColumns);
            // The procedure is looked up by the selected node's text; none found leaves the list
            // empty.
            IVistaDBClrProcedureInformation proc = database.GetClrProcedures()[mainTreeView.SelectedNode.Text];
            if (proc == null)
                return;
            AddInfoItem("Name", proc.Name, 13);
            AddInfoItem("Assembly", proc.AssemblyName, 13);
            AddInfoItem("Full Hosted Name", proc.FullHostedName, 13);
            AddInfoItem("Signature", proc.Signature, 13);
            AddInfoItem("Description", proc.Description, 13);
        }

        private void GetTriggersInformation()
        {
            PrepareListView(TypeOfInfo.Triggers, true);
            // Lists the triggers under the selected node, those FillTreeViewNode matched to this
            // table or assembly. A node whose trigger is no longer in the database is skipped.
            foreach (TreeNode node in mainTreeView.SelectedNode.Nodes)
            {
                IVistaDBClrTriggerInformation trigger = database.GetClrTriggers()[node.Text];
                if (trigger == null)
                    continue;
                ListViewItem item = listViewMain.Items.Add(trigger.Name, 14);
                item.Group = listViewMain.Groups[14];
                item.SubItems.Add(trigger.TableName);
                item.SubItems.Add(ParseTriggerEvent(trigger.TriggerAction));
                item.SubItems.Add(trigger.AssemblyName);
                item.SubItems.Add(trigger.FullHostedName);
                item.SubItems.Add(trigger.Signature);
                item.SubItems.Add(trigger.Description);
            }
        }

        private void GetTriggerInformation(bool updateColumns)
        {
            PrepareListView(TypeOfInfo.Trigger, updateColumns);
            // The trigger is looked up by the selected node's text; none found leaves the list
            // empty.
            IVistaDBClrTriggerInformation trigger = database.GetClrTriggers()[mainTreeView.SelectedNode.Text];
            if (trigger == null)
                return;
            AddInfoItem("Table", trigger.TableName, 15);
            AddInfoItem("Action", ParseTriggerEvent(trigger.TriggerAction), 15);
            AddInfoItem("Assembly", trigger.AssemblyName, 15);
            AddInfoItem("Full Hosted Name", trigger.FullHostedName, 15);
            AddInfoItem("Signature", trigger.Signature, 15);
            AddInfoItem("Description", trigger.Description, 15);
        }

        private void GetProgrammabilityInformation()
        {
            PrepareListView(TypeOfInfo.Programmability, true);
            // The counts come from the tree, not the database. Nodes[0] is the root, and its
            // Programmability node holds Assemblies, Stored Procedures and UDF Functions, each
            // shown with its child count, as in "Assemblies (3)".
            foreach (TreeNode node in mainTreeView.Nodes[0].Nodes[KeyProgrammability].Nodes)
            {
                ListViewItem item = listViewMain.Items.Add(node.Text + " (" + node.Nodes.Count + ")", 2);
                item.Group = listViewMain.Groups[21];
            }
        }

        private DataTable LoadStoredObjects(bool procedure)
        {
            // Keeps only rows whose PARAM_ORDER is -1, sorted by PROC_NAME; procedure chooses
            // which table function is queried.
            DataTable table = new DataTable();
            using (VistaDBConnection cnn = new VistaDBConnection(database))
            using (VistaDBDataAdapter adapter = new VistaDBDataAdapter(
                string.Format("SELECT * FROM {0} WHERE PARAM_ORDER = -1 ORDER BY PROC_NAME", procedure ? "sp_stored_procedures()" : "sp_udf()"), cnn))
            {
                adapter.Fill(table);
            }
            return table;
        }

        private void GetStoredObjectsInformation(bool procedure)
        {
            PrepareListView(procedure ? TypeOfInfo.StoredProcs : TypeOfInfo.Udfs, true);
            try
            {
                // A VistaDBException from the query is reported and leaves the rows added so far.
                foreach (DataRow row in LoadStoredObjects(procedure).Rows)
                {
                    ListViewItem item = listViewMain.Items.Add(row["PROC_NAME"].ToString(), 11);
                    item.Group = listViewMain.Groups[procedure ? 17 : 23];
                    item.SubItems.Add(row["PROC_DESCRIPTION"].ToString());
                }
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Load Stored Code");
            }
        }

        private void GetStoredObjectInformation(bool procedure)
        {
            PrepareListView(procedure ? TypeOfInfo.StoredProc : TypeOfInfo.Udf, true);
            // The selected node's text is the object's name. The first row whose name matches by
            // NameComparison fills the list, and a name with no row leaves it empty.
            string name = mainTreeView.SelectedNode.Text;
            try
            {
                foreach (DataRow row in LoadStoredObjects(procedure).Rows)
                {
                    if (NameComparison(row["PROC_NAME"].ToString(), name) != 0)
                        continue;
                    int group = procedure ? 18 : 22;
                    AddInfoItem("Name", name, group);
                    if (!procedure)
                        AddInfoItem("Return Type", (VistaDBType)Convert.ToInt32(row["RETURN_TYPE"]), group);
                    ListViewItem last = AddInfoItem("Description", row["PROC_DESCRIPTION"], group);
                    // Comes after the rows: the object's SQL goes to PrepareTextBox together with
                    // the last row added.
                    PrepareTextBox(row["PROC_SQL"].ToString(), last);
                    // Only the first matching row is shown.
                    break;
                }
            }
            catch (VistaDBException ex)
            {
                VistaDBErrorBox.Show(ex, "Load Stored Code");
            }
        }

        /// <summary>
        /// Reads one parameter of a stored procedure (or UDF) from sp_stored_procedures() (or sp_udf()).
        /// </summary>
        public VistaDBParameterInformation ReadSPparameterInfo(string objName, string paramName, bool procedure)
        {
            // Returns null when no row matches both names. The names go in as command parameters;
            // only the table function's name is formatted into the text, and it is one of two
            // fixed strings.
            using (VistaDBConnection cnn = new VistaDBConnection(database))
            using (VistaDBCommand cmd = new VistaDBCommand(string.Format(
                "SELECT PARAM_NAME, PARAM_TYPE, PARAM_ORDER, PARAM_IS_OUT, PARAM_DEFAULT FROM {0} WHERE PROC_NAME = @procName AND PARAM_NAME = @paramName",
                procedure ? "sp_stored_procedures()" : "sp_udf()"), cnn))
            {
                cmd.Parameters.AddWithValue("@procName", objName);
                cmd.Parameters.AddWithValue("@paramName", paramName);
                using (VistaDBDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    VistaDBParameterInformation info = new VistaDBParameterInformation();
                    info.Name = reader.GetString(0);
                    // Type and order are read as integers and converted; a NULL default gives null
                    // rather than an empty string.
                    info.Type = (VistaDBType)Convert.ToInt32(reader.GetValue(1));
                    info.Orninal = Convert.ToInt32(reader.GetValue(2));
                    info.OutParameter = Convert.ToBoolean(reader.GetValue(3));
                    info.DefaultValue = reader.IsDBNull(4) ? null : reader.GetValue(4).ToString();
                    return info;
                }
            }
        }

        #endregion

        #region Menus and toolbar

        // shows (in the context menu) or enables (in the main menu and the toolbar) the items
        private static void SetItems(bool on, bool contextMenu, params ToolStripItem[] items)
        {
            foreach (ToolStripItem item in items)
            {
                // Unavailable context items take no space in the menu, while disabled main menu
                // and toolbar items stay visible.
                if (contextMenu)
                    item.Available = on;
                else
                    item.Enabled = on;
            }
        }

        /// <summary>
        /// Shows the tree's context menu items that fit the selected node and the access mode.
        /// </summary>
        public void UpdateContextMenuItems()
        {
            // With no database, key stays null, so every item below except New Database is hidden,
            // Refresh too.
            bool open = database != null;
            // Read-only mode hides every command that changes the database but keeps Refresh.
            bool write = open && !ReadOnly;
            TreeNode node = mainTreeView.SelectedNode;
            string key = open && node != null ? node.Name : null;

            cmNewDatabase.Visible = !open;
            SetItems(write && (key == KeyTbls || key == KeyTbl), true, cmCreateTbl);
            SetItems(write && key == KeyTbl, true, cmCopyTblStruct, cmAlterTbl, cmDelRecords, cmDropTbl);
            SetItems(write && (key == KeyViews || key == KeyView), true, cmCreateView);
            SetItems(write && key == KeyView, true, cmRenameView, cmAlterView, cmDropView);
            SetItems(write && (key == KeyIdxs || key == KeyIdx), true, cmCreateIdx);
            SetItems(write && key == KeyIdx, true, cmAlterIdx, cmDropIdx);
            SetItems(write && (key == KeyConstrs || key == KeyConstr), true, cmCreateConstr);
            SetItems(write && key == KeyConstr, true, cmAlterConstr, cmDropConstr);
            // A foreign key node shares KeyRel with a relationship; Create Foreign Key shows only
            // for one under the Foreign Keys node.
            SetItems(write && (key == KeyFKeys || (key == KeyRel && node.Parent.Name == KeyFKeys)), true, cmCreateFK);
            // Alter and Drop show for any KeyRel node, under Foreign Keys or under Relationships.
            SetItems(write && key == KeyRel, true, cmAlterFK, cmDropFK);
            SetItems(write && (key == KeyAssms || key == KeyAss), true, cmCreateAssem);
            SetItems(write && key == KeyAss, true, cmDropAssem);
            SetItems(write && (key == KeyTriggers || key == KeyTrigger), true, cmNewTrigger);
            SetItems(write && key == KeyTrigger, true, cmDropTrigger);
            SetItems(write && (key == KeyAss || key == KeyProc), true, cmRegProc);
            SetItems(write && key == KeyProc, true, cmUnregProc);
            SetItems(write && (key == KeyColumns || key == KeyColumn), true, cmAddColumn);
            SetItems(write && key == KeyColumn, true, cmAlterColumn, cmDropColumn);
            SetItems(write && key == KeyStoredProcs, true, cmCreateSP);
            SetItems(write && key == KeyStoredProc, true, cmAlterSP, cmDropSp);
            SetItems(write && key == KeyUdfs, true, cmCreateUdf);
            SetItems(write && key == KeyUdf, true, cmAlterUdf, cmDropUdf);
            SetItems(key != null, true, cmRefresh);

            // a separator shows only between two groups of shown items
            ToolStripItem pending = null;
            bool shownBefore = false;
            // Each separator is first hidden and marked pending only after some item was shown;
            // the next shown item then shows it. For A, sep1, hidden B, sep2, C: sep1 goes
            // pending, sep2 replaces it, and C shows sep2, so one separator sits between A and C.
            // Leading and trailing separators stay hidden.
            foreach (ToolStripItem item in contextMenuStripMain.Items)
            {
                if (item is ToolStripSeparator)
                {
                    item.Available = false;
                    if (shownBefore)
                        pending = item;
                }
                else if (item.Available)
                {
                    if (pending != null)
                        pending.Available = true;
                    pending = null;
                    shownBefore = true;
                }
            }
        }

        /// <summary>
        /// Enables the main menu and toolbar items that fit the selected node and the access mode.
        /// </summary>
        private void OnSelectedNode(bool updateContextMenu)
        {
            bool open = database != null;
            bool write = open && !ReadOnly;
            TreeNode node = mainTreeView.SelectedNode;
            string key = open && node != null ? node.Name : null;
            // True for the table node and every node under it, so index, constraint and foreign
            // key commands work from any of the table's lists.
            bool inTable = open && FindParent(node, KeyTbl) != null;

            // Commands that only need an open database, read-only or not.
            SetItems(open, false, closeDBtoolStripMenuItem, toolStripClose, newQueryToolStripMenuItem, loadQueryToolStripMenuItem,
                saveQueryToolStripMenuItem, toolStripButtonNewQuery, toolStripButtonOpenQuery, toolStripButtonSaveSQL,
                xMLImportAndExportToolStripMenuItem, openDatabaseConfigurationToolStripMenuItem, saveConfigurationToolStripMenuItem,
                saveConfigurationAsToolStripMenuItem, printMainWindowToolStripMenuItem, databasePropertiesToolStripMenuItem,
                toolStripButtonStart);
            // Commands that change the database need write access but no particular selection.
            SetItems(write, false, encryptionSettingsToolStripMenuItem, createToolStripMenuItem, toolStripCreateTable,
                defineCLRTriggerToolStripMenuItem, createNewVIewToolStripMenuItem, toolStripButtonNewView,
                createNewAssemblyToolStripMenuItem, toolStripButtonCreateAss);
            SetItems(write && key == KeyTbl, false, copyStructToolStripMenuItem, toolStripMenuItemAlterTbl, DelAlltoolStripMenuItem,
                dropTableToolStripMenuItem, toolStripDropTableButton);
            SetItems(write && inTable, false, createNewIndexToolStripMenuItem, toolStripMngIndexButton, CreateConstraintsToolStripMenuItem,
                toolStripMngConstraintsButton, createFKMenuItem, toolStripMngFKButton);
            SetItems(write && key == KeyIdx, false, DelIndexToolStripMenuItem, toolStripDelIndex);
            SetItems(write && key == KeyConstr, false, deleteConstraintToolStripMenuItem, toolStripDelConstraint);
            SetItems(write && key == KeyRel, false, deleteFKToolStripMenuItem, toolStripDelFK);
            SetItems(write && key == KeyTrigger, false, dropCLRTriggerToolStripMenuItem);
            SetItems(write && key == KeyView, false, deleteNewViewToolStripMenuItem, alterViewToolStripMenuItem, toolStripButtonDropView);
            SetItems(write && key == KeyAss, false, dropAssemblyToolStripMenuItem, toolStripButtonDropAss);
            SetItems(write && (key == KeyAss || key == KeyProc), false, registerNewProcedureToolStripMenuItem, toolStripButtonCreateCLR);
            SetItems(write && key == KeyProc, false, dropProcedureToolStripMenuItem, toolStripButtonDropCLR);
            // Commit and rollback are enabled only inside a transaction; the label shows the
            // nesting level, and 0 with no database.
            bool inTransaction = open && database.TransactionLevel > 0;
            SetItems(inTransaction, false, toolStripButtonCommit, toolStripButtonRollBack);
            toolStripLabel1.Visible = toolStripLabelTransLevel.Visible = inTransaction;
            toolStripLabelTransLevel.Text = open ? database.TransactionLevel.ToString() : "0";

            if (updateContextMenu)
                UpdateContextMenuItems();
        }

        #endregion

        #region Child forms

        /// <summary>
        /// Forgets a closed child form and takes it off the Window menu.
        /// </summary>
        public void CloseChildForm(string formTitle)
        {
            // The form is found by its title both in childForms and on the Window menu.
            childForms.Remove(formTitle);
            DeleteChildWndFromMainMenu(formTitle);
        }

        #endregion

        #region Window

        private void MainForm_Move(object sender, EventArgs e)
        {
            // Bounds are saved only in the normal state, so a maximized or minimized window keeps
            // its restore size in the settings.
            if (WindowState == FormWindowState.Normal)
                Settings.Default.WindowBounds = Bounds;
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal)
                Settings.Default.WindowBounds = Bounds;
            if (sqlTextBox != null && sqlTextBox.Visible)
            {
                // Keeps the stored-code box inside the list view: 22 pixels narrower than its
                // client area and ending 11 pixels above its bottom, never negative. With a
                // 400×300 client area and Top 100, the box becomes 378×189.
                sqlTextBox.Width = listViewMain.ClientRectangle.Width - 22;
                sqlTextBox.Height = Math.Max(0, listViewMain.ClientRectangle.Height - sqlTextBox.Top - 11);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the database and its child forms before the DDA object is disposed.
            CloseDatabase();
            if (dda != null)
                dda.Dispose();
            dda = null;
            // Saves bounds, access mode and recent files in one write when the window closes.
            Settings.Default.Save();
        }

        #endregion

        #region Menu handlers

        /// <summary>
        /// The menu, toolbar and context menu entries below share these actions.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewDatabase();
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            NewDatabase();
        }

        private void cmNewDatabase_Click(object sender, EventArgs e)
        {
            NewDatabase();
        }

        private void openVistaDBDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenDatabase();
        }

        private void toolStripSplitButtonOpen_ButtonClick(object sender, EventArgs e)
        {
            OpenDatabase();
        }

        private void closeDBtoolStripMenuItem_Click(object sender, EventArgs e)
        {
            CloseDatabase();
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            CloseDatabase();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Application.ProductVersion comes from the assembly's version attributes.
            MessageBox.Show(this, WindowTitle + " " + Application.ProductVersion + Environment.NewLine +
                "Creates, browses and changes VistaDB databases.", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion
    }
}
