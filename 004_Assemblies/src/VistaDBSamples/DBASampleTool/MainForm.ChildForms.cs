/*
 * Handles the main form's menu, context-menu and tree-view events for schema work on the open
 * VistaDB database. It creates, alters and drops tables, columns, views, assemblies, CLR
 * procedures, stored procedures, UDFs and triggers. Click handlers check the selected tree node
 * and either call a create or drop routine or call CreateChildForm. CreateChildForm builds one
 * editor per title, keeps it in childForms and adds a Window menu entry that ShowChildForm uses to
 * bring it back. The editors call back into CreateTable, AlterTable, StoredProcsAPI and similar
 * methods through delegates. After a change, the affected tree branch is cleared and refilled with
 * FillTreeViewNode.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Reflection;
using VistaDB.DDA;
using VistaDB;
using VistaDB.Diagnostic;
using VistaDB.Engine;
using VistaDB.Provider;
using Extra;

namespace DBASampleTool
{
    public partial class MainForm : Form
    {
        #region Mouse events handlers for nodes context menus

        private void toolStripMenuItem11_Click(object sender, EventArgs e)
        {
            CreateConstraint();
        }

        private void toolStripMenuItemDelConstr_Click(object sender, EventArgs e)
        {
            DropConstraint();            
        }

        private void manageForeignKeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateFK();            
        }
        
        private void deleteForeignKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DropFK();
        }
        
        /// <summary>
        /// This handler and toolStripMenuItemDelAll_Click below both end in DeleteAllRecords, so
        /// two menu entries share one deletion path.
        /// </summary>
        private void DelAlltoolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteAllRecords();
        }        

        private void toolStripMenuItemDelAll_Click(object sender, EventArgs e)
        {
            DeleteAllRecords();
        }
        
        /// <summary>
        /// This handler and the three below act only when a table schema is loaded and a node is
        /// selected. They pass the loaded table's name and the selected node's text as the column
        /// argument.
        /// </summary>
        private void setIdentityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentTableSchema != null && mainTreeView.SelectedNode != null)
                SetIdentity(currentTableSchema.Name, mainTreeView.SelectedNode.Text);
        }
        
        private void DropIdentToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (currentTableSchema != null && mainTreeView.SelectedNode != null)
                DropIdentity(currentTableSchema.Name, mainTreeView.SelectedNode.Text);
        }
        
        private void setDefaultValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentTableSchema != null && mainTreeView.SelectedNode != null)
                SetDefaultValue(currentTableSchema.Name, mainTreeView.SelectedNode.Text);
        }

        private void dropDefaultValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentTableSchema != null && mainTreeView.SelectedNode != null)
                DropDefaultValue(currentTableSchema.Name, mainTreeView.SelectedNode.Text);
        }

        /// <summary>
        /// Checking a row in the CLR procedures list registers that procedure, and unchecking it
        /// unregisters it. listViewReady guards against re-entry, because changing Checked from
        /// code raises this event again.
        /// </summary>
        private void listViewMain_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Events are ignored while listViewReady is false or when the selected node is not the
            // CLR procedures node.
            if (!listViewReady || mainTreeView.SelectedNode.Name != KeyProcs)
                return;

            // Cleared before any change so that the Checked reversal below re-enters this handler
            // and returns at once, instead of dropping the procedure.
            listViewReady = false;            
            try
            {
                ListViewItem item = e.Item;
                // The procedures node hangs under an assembly node, so its parent's text is the
                // assembly name.
                string assemblyName = mainTreeView.SelectedNode.Parent.Text;
                

                if (item.Checked)
                {
                    // Subitem 1 is passed as the method name and subitem 3 as the description, so
                    // these positions must match the list's column layout.
                    if (!CreateCLRProcedure(e.Item.Text, e.Item.SubItems[1].Text, assemblyName, e.Item.SubItems[3].Text))
                    {
                        listViewReady = false;
                        // Registration failed, so the checkbox goes back to unchecked. The guard
                        // makes the re-raised event do nothing rather than call DropCLRProc.
                        item.Checked = !item.Checked;
                    }
                }
                else
                    DropCLRProc(e.Item.Text, EventArgs.Empty);
            }
            finally
            {
                // Restored in finally so that later user clicks are processed even after an
                // exception.
                listViewReady = true;
            }
        }

        private void cmAlterIdx_Click(object sender, EventArgs e)
        {
            // An index node sits under the table's indexes node, so Parent.Parent is the table
            // node.
            string idxName = mainTreeView.SelectedNode.Text;
            string tableName = mainTreeView.SelectedNode.Parent.Parent.Text;
            // The shared manager is initialized for the table's indexes before the index is
            // selected and modify is started on it.
            tableObjectsManagerForm.InitializeForm(TypeOfInfo.Indexes, database, tableName, true, ReadOnly);
            tableObjectsManagerForm.SelectCurrentObject(idxName);
            tableObjectsManagerForm.Modify();
        }
                
        private void DropColumn(object sender, EventArgs e)
        {
            try
            {
                // Removes the column from the in-memory schema, then writes the whole schema back
                // with AlterTable. Nothing changes in the database until the user confirms.
                string columnName = mainTreeView.SelectedNode.Text;
                if (MessageBox.Show("Drop column " + columnName + "?", WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
                currentTableSchema.DropColumn(columnName);
                database.AlterTable(currentTableSchema.Name, currentTableSchema);
                
                // The column node sits under the columns node under the table node. The table's
                // indexes node is rebuilt from the database after the alter.
                TreeNode tableNode = mainTreeView.SelectedNode.Parent.Parent;
                TreeNode indexesNode = tableNode.Nodes[KeyIdxs];
                indexesNode.Nodes.Clear();
                FillTreeViewNode(TypeOfInfo.Indexes, indexesNode);


                // The column node is removed only after the alter and the index refresh succeed;
                // on an exception it stays in the tree.
                mainTreeView.SelectedNode.Remove();
            }
            catch (VistaDBException vistaEx)
            {
                VistaDBErrorBox.Show(vistaEx, "Drop Column");
            }
            catch (System.Exception)
            {
                Debug.Assert(false, "Unhandled exception in the DropColumn method");
            }
            finally
            {
                // Runs on every path, including when the user answers No, because a return inside
                // try still reaches finally. The table's schema is therefore reloaded after each
                // attempt.
                LoadTableSchema(currentTableSchema.Name, true);
            }
        }

        #endregion

        #region Mouse events handlers for tree view

        /// <summary>
        /// Maps the selected node's Name key to a view: database info, the SQL window, data grids,
        /// the table-objects manager for constraints, indexes and foreign keys, or the info grid
        /// for the rest. A key not in the list shows nothing new but still refocuses the tree and
        /// calls OnSelectedNode.
        /// </summary>
        private void mainTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            switch (node.Name)
            {
                case KeyDb:
                    ShowDatabaseInfo();
                    break;
                case KeySQL:
                    ShowSQLWnd();
                    break;
                case KeyTbls:
                    ShowInfoGrid(TypeOfInfo.Tables);
                    break;
                case KeyTbl:                
                    ShowInfoGrid(TypeOfInfo.Table);
                    break;
                case KeyData:
                    ShowDataWnd();
                    break;
                case KeyColumns:
                    ShowInfoGrid(TypeOfInfo.Columns);
                    break;
                case KeyColumn:
                    ShowInfoGrid(TypeOfInfo.Column);
                    break;
                case KeyConstrs:
                    ShowTableObjectsManager(TypeOfInfo.Constraints);
                    break;
                case KeyConstr:
                    ShowInfoGrid(TypeOfInfo.Constraint);
                    break;
                case KeyIdxs:
                    ShowTableObjectsManager(TypeOfInfo.Indexes);
                    break;
                case KeyIdx:
                    ShowInfoGrid(TypeOfInfo.Index);
                    break;
                case KeyFKeys:
                    ShowTableObjectsManager(TypeOfInfo.ForeignKeys);
                    break;
                case KeyViews:
                    ShowInfoGrid(TypeOfInfo.Views);
                    break;
                case KeyView:
                    ShowInfoGrid(TypeOfInfo.View);
                    break;
                case KeyViewColumns:
                    ShowInfoGrid(TypeOfInfo.ViewColumns);
                    break;
                case KeyViewCol:
                    ShowInfoGrid(TypeOfInfo.ViewColumn);
                    break;
                case KeyViewData:
                    ShowViewDataGrid();
                    break;
                case KeyRel:
                    ShowInfoGrid(TypeOfInfo.Relationship);
                    break;
                case KeyRels:
                    ShowInfoGrid(TypeOfInfo.Relationships);
                    break;
                case KeyAss:
                    ShowInfoGrid(TypeOfInfo.Assembly);
                    break;
                case KeyAssms:
                    ShowInfoGrid(TypeOfInfo.Assemblies);
                    break;
                case KeyProcs:
                    ShowInfoGrid(TypeOfInfo.ClrProcs);
                    break;
                case KeyProc:
                    ShowInfoGrid(TypeOfInfo.ClrProc);
                    break;
                case KeyTriggers:
                    ShowInfoGrid(TypeOfInfo.Triggers);
                    break;
                case KeyTrigger:
                    ShowInfoGrid(TypeOfInfo.Trigger);
                    break;
                case KeyStoredProcs:
                    ShowInfoGrid(TypeOfInfo.StoredProcs);
                    break;
                case KeyStoredProc:
                    ShowInfoGrid(TypeOfInfo.StoredProc);
                    break;
                case KeyProcParameters:
                    ShowInfoGrid(TypeOfInfo.StoredProcParams);
                    break;
                case KeyParameter:
                    ShowInfoGrid(TypeOfInfo.StoredProcParam);
                    break;
                case KeyProgrammability:
                    ShowInfoGrid(TypeOfInfo.Programmability);
                    break;
                case KeyUdfs:
                    ShowInfoGrid(TypeOfInfo.Udfs);
                    break;
                case KeyUdf:
                    ShowInfoGrid(TypeOfInfo.Udf);
                    break;
            }
            // Selection is also changed from code (CreateTable and AlterTable set SelectedNode),
            // so focus is pulled back to the tree each time.
            if (!mainTreeView.Focused)
                mainTreeView.Focus();
            OnSelectedNode(true);
        }

        #endregion

        #region Grid data error handler

        /// <summary>
        /// Handling this event stops DataGridView from showing its own error dialog; debug builds
        /// report the error through the assert.
        /// </summary>
        private void GridDataError(object sender, DataGridViewDataErrorEventArgs e)
        {            
            Debug.Assert(false, "Unhandled exception was raised by dataGridView");
        } 

        #endregion

        #region CreatingTable

        /// <summary>
        /// Passed to CreateTableForm as CreateTableDelegate. It creates the table and inserts a
        /// KeyTbl node at its sorted place under the Tables node. It then fills the node and
        /// selects it, which raises AfterSelect. Returns true on success and false after any
        /// exception.
        /// </summary>
        public bool CreateTable(IVistaDBTableSchema tblSchema, string name)
        {
            try
            {
                tblSchema.Name = name;
                // The returned table object is disposed at once, since only the creation is needed
                // here.
                using (database.CreateTable(tblSchema, true, false))
                {
                }
                // start refilling nodes                
                LoadTableSchema(name, true);
                TreeNode tblsNode = mainTreeView.Nodes[0].Nodes[KeyTbls];
                TreeNode tblNode = new TreeNode(name, 5, 5); tblNode.Name = KeyTbl;
                // Compares names with the database culture so the position matches the order of
                // the existing nodes.
                int ind = GetAlphaBetickalNodePosition(tblsNode.Nodes, name, database.Culture);
                tblsNode.Nodes.Insert(ind, tblNode);
                FillTreeViewNode(TypeOfInfo.Table, tblNode);
                //it shows the grid with new table info 
                mainTreeView.SelectedNode = tblNode;
                // finish refilling nodes
                return true;
            }
            catch (VistaDBException vistaExc)
            {
                // After the error is shown, a table with the schema's name is dropped if it
                // exists. Exceptions that carry error code 145 skip the drop.
                VistaDBErrorBox.Show(vistaExc, "Create Table");
                // delete only newly created table
                if (!vistaExc.Contains(145) && database.GetTableNames().Contains(tblSchema.Name))
                    database.DropTable(tblSchema.Name);
            }
            catch
            {
                Debug.Assert(false, "Unhandled Exception in the CreateTable method");
            }
            // Reached only after one of the catch blocks.
            return false;
        }

        #endregion

        #region Altering Table

        /// <summary>
        /// copySchemaFlag picks the mode. When set, a new table is created from the edited schema;
        /// when clear, the table named initialName is altered in place, possibly under a new name.
        /// A null newTblName keeps the current name. The finally block updates the tree on both the
        /// success and the failure path.
        /// </summary>
        public bool AlterTable(IVistaDBTableSchema tblSchema, string newTblName)
        {
            // Kept so that the node can be found by its old text and the schema name rolled back
            // on failure.
            string initialName = tblSchema.Name;
            try
            {
                if (newTblName != null)
                    tblSchema.Name = newTblName;                
                if (copySchemaFlag)
                {
                    using (database.CreateTable(tblSchema, true, false))
                    {
                    }
                }
                else
                {
                    database.AlterTable(initialName, tblSchema);
                    LoadTableSchema(tblSchema.Name, true);
                }
                return true;
            }
            catch (Exception exc)
            {
                VistaDBErrorBox.Show(exc, "Alter Table");
                // Resets the name so the finally block sees tblSchema.Name equal to initialName. A
                // failed copy then refreshes the existing node instead of adding one.
                tblSchema.Name = initialName;
                LoadTableSchema(initialName, true);
                return false;
            }
            finally
            {
                // A copy under a new name adds a node. Example: copying Orders as Orders2 leaves
                // the Orders node alone and inserts Orders2 at its sorted place. A copy under the
                // same name falls to the else branch.
                if (copySchemaFlag && tblSchema.Name != initialName)
                {
                    LoadTableSchema(newTblName, true);
                    TreeNode tblsNode = mainTreeView.Nodes[0].Nodes[KeyTbls];
                    TreeNode tblNode = new TreeNode(newTblName, 5, 5); tblNode.Name = KeyTbl;
                    int ind = GetAlphaBetickalNodePosition(tblsNode.Nodes, newTblName, database.Culture);
                    tblsNode.Nodes.Insert(ind, tblNode);
                    FillTreeViewNode(TypeOfInfo.Table, tblNode);
                    mainTreeView.SelectedNode = tblNode;
                }                    
                else
                {
                    TreeNode tblsNode = mainTreeView.Nodes[0].Nodes[KeyTbls];
                    // Looked up by initialName, because on a rename the node still carries the old
                    // text at this point.
                    TreeNode tblNode = GetNodeByText(tblsNode.Nodes, initialName, database.Culture);
                    Debug.Assert(tblNode != null, "Cannot find table node");
                    tblNode.Nodes.Clear();
                    // On a rename, the node is removed and reinserted at its new sorted place so
                    // the Tables list stays alphabetical.
                    if (tblSchema.Name.CompareTo(tblNode.Text) != 0)
                    {
                        tblNode.Text = tblSchema.Name;
                        tblsNode.Nodes.Remove(tblNode);
                        int ind = GetAlphaBetickalNodePosition(tblsNode.Nodes, tblNode.Text, database.Culture);
                        tblsNode.Nodes.Insert(ind, tblNode);
                    }
                    FillTreeViewNode(TypeOfInfo.Table, tblNode);
                    mainTreeView.SelectedNode = tblNode;
                    GetTableProperty();
                }
            }
        }

        #endregion

        #region CreateTableForm

        /// <summary>
        /// One handler serves the create, alter and copy-structure items and tells them apart by
        /// comparing the sender's Text with known menu items. Copy is also recognized by reference
        /// to copyStructToolStripMenuItem. copySchemaFlag is set here and read later by
        /// CreateChildForm for the title and by AlterTable.
        /// </summary>
        private void CreateTableForm(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            string text = item.Text;
            bool alter = false;
            if (text.CompareTo(toolStripMenuItemAlterTbl.Text) == 0)
            {
                alter = true;
            }
            // Copy opens an alter-mode form, but AlterTable then creates a new table because of
            // the flag.
            if (text.CompareTo(cmCopyTblStruct.Text) == 0 || item == copyStructToolStripMenuItem)
            {
                alter = true; copySchemaFlag = true;
            }
            else
                copySchemaFlag = false;
            if (database == null)
                return;
            // Alter and copy need a selected table node, because the schema to edit is loaded from
            // it.
            if (alter && (mainTreeView.SelectedNode == null || mainTreeView.SelectedNode.Name.CompareTo(KeyTbl) != 0))
                return;

            try
            {
                CreateChildForm(TypeOfInfo.Table, alter);
            }
            catch (VistaDBException vdbEx)
            {
                VistaDBErrorBox.Show(vdbEx, "Create Table");
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception happened in CreateTable method");
            }
        }
            
        #endregion
        
        #region Creation and dropping of assemblies

        /// <summary>
        /// Invokes processing of creation of new assembly
        /// </summary>
        private void CreateAssemblyForm(object sender, EventArgs e)
        {
            if (database == null)
                return;
            
            try
            {
                CreateChildForm(TypeOfInfo.Assembly, false);
            }
            catch 
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateAssembly method");
            }
        }

        /// <summary>
        /// Creates an assembly
        /// </summary>
        /// <param name="assemblyName">Stands for AssemblyName property</param>
        /// <param name="asFileName">Stands for FileName property</param>
        /// <param name="description">Can be null</param>
        public bool CreateAssembly(string assemblyName, string asFileName,  string description)
        {
            try
            {
                // The description may be null.
                database.AddAssembly(assemblyName, asFileName, description);
                return true;
            }
            catch (VistaDBException vdbEx)
            {
                VistaDBErrorBox.Show(vdbEx, "Create Assembly");
                return false;
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateAssembly method");
                return false;
            }
            finally
            {
                // refills the parent node of current node
                TreeNode assNode = mainTreeView.Nodes[0].Nodes[4];
                // Runs whether or not AddAssembly succeeded. It rebuilds the fifth child of the
                // root as programmability and shows the assemblies grid.
                assNode.Nodes.Clear();
                FillTreeViewNode(TypeOfInfo.Programmability, assNode);
                ShowInfoGrid(TypeOfInfo.Assemblies);
            }
        }

        /// <summary>
        /// Drops an assembly
        /// </summary>
        public void DropAssembly(object sender, EventArgs args)
        {
            // Only a node keyed as an assembly can be dropped; any other selection returns without
            // a prompt.
            if (mainTreeView.SelectedNode == null || mainTreeView.SelectedNode.Name.CompareTo(KeyAss) != 0)
                return;
            
            string assName = mainTreeView.SelectedNode.Text;
            if (MessageBox.Show("Do you want to drop assembly " + assName + " ?", WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;
            try
            {
                
                IVistaDBClrProcedureCollection procCol = database.GetClrProcedures();
                database.DropAssembly(assName, false);
            }
            catch (VistaDBException vdbEx)
            {
                VistaDBErrorBox.Show(vdbEx, "Delete Assembly");
            }
            finally
            {
                // Refills the first child of the programmability branch as the assemblies list,
                // after a failed drop too, and then updates the context menu items.
                TreeNode node = mainTreeView.Nodes[0].Nodes[4].Nodes[0];
                node.Nodes.Clear();
                FillTreeViewNode(TypeOfInfo.Assemblies, node);
                ShowInfoGrid(TypeOfInfo.Assemblies);
                UpdateContextMenuItems();
            }
        }

        /// <summary>
        /// Invokes processing of creation of new CLR stored procedure
        /// </summary>
        private void CreateCLRProcForm(object sender, EventArgs e)
        {
            // The form opens only when an assembly node or a CLR procedure node is selected; any
            // other node returns early.
            if (mainTreeView.SelectedNode == null)
                return;

            string assName = String.Empty;
            int ind = 0;
            
            // define in what tree node user selected to create new CLR SP
            if (mainTreeView.SelectedNode.Name.CompareTo(KeyAss) != 0)
            {
                if (mainTreeView.SelectedNode.Name.CompareTo(KeyProc) != 0)
                    return;

                assName = mainTreeView.SelectedNode.Parent.Text;
                ind = mainTreeView.SelectedNode.Parent.Nodes.Count;
            }
            else
            {
                assName = mainTreeView.SelectedNode.Text;
                ind = mainTreeView.SelectedNode.Nodes.Count;
            }
            CreateChildForm(TypeOfInfo.ClrProc, false);
        }
        #endregion

        #region Stored procedures and UDFs

        /// <summary>
        /// Deletes a stored object (procedure or UDF)
        /// </summary>
        /// <param name="objName">stands for the target object name</param>
        /// <param name="procedure">true if procedure, false for udf</param>
        private void DropStoredObject(string objName, bool procedure)
        {            
            // A No answer cancels before any SQL runs.
            if (MessageBox.Show(String.Format("Drop {0} {1}?",
                procedure ? "stored procedure" : "udf function",
                objName),
                WindowTitle,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) 
                == DialogResult.No)
                return;

            // The name is wrapped in square brackets. Example: objName MyProc with procedure true
            // runs "DROP PROCEDURE [MyProc]"; with false it runs "DROP FUNCTION [MyProc]".
            StoredProcsAPI(String.Format("DROP {0} [{1}]",
                procedure ? "PROCEDURE" : "FUNCTION",
                objName));
        }
        #endregion

        #region CRUD sprocs and udfs form handling
        /// <summary>
        /// Creates a modify sproc form when the ALTER button pressed
        /// </summary>
        private void AlterSpForm(object sender, EventArgs e)
        {
            CreateChildForm(TypeOfInfo.StoredProc, true);
        }

        /// <summary>
        /// Creates a create sproc form when the NEW button pressed
        /// </summary>
        private void CreateSPForm(object sender, EventArgs e)
        {
            // If the selected node is a stored procedure, the form is opened in alter mode.
            CreateChildForm(
                TypeOfInfo.StoredProc,
                mainTreeView.SelectedNode.Name.CompareTo(KeyStoredProc) == 0
                );
        }

        #endregion
        
        #region registration and unregistration of CRL sprocs and udfs in database

        /// <summary>Performs database.AddSp/Udf/AlterSp/UdfDropSp/Udf(ddlSqlStr)</summary>
        /// <param name="sql">stands for DDL sql</param>
        /// <returns>true if stored procedure's function created, discovered or deleted successful</returns>
        public bool StoredProcsAPI(string sql)
        {
            // A negative result from RunDDLSQL means failure, and the tree is left unchanged. Any
            // value of zero or more counts as success.
            int affected = RunDDLSQL(sql);
            if (affected < 0)
                return false;
            // refills the parent node of current node
            TreeNode node = mainTreeView.Nodes[0].Nodes[4];
            // Rebuilds the fifth root child as programmability, so new, altered or dropped
            // procedures and UDFs appear in the tree.
            node.Nodes.Clear();
            FillTreeViewNode(TypeOfInfo.Programmability, node);
            ShowInfoGrid(TypeOfInfo.Programmability);
            return true;
        }

        /// <summary>
        /// Registers procName as a CLR procedure bound to methodName in assemblyName. The list
        /// checkbox handler uses a false result to revert the row's checkbox.
        /// </summary>
        public bool CreateCLRProcedure(string procName, string methodName, string assemblyName, string description)
        {
            try
            {
                database.RegisterClrProcedure(procName, methodName, assemblyName, description);
                return true;
            }
            catch (VistaDBException vdbEx)
            {
                VistaDBErrorBox.Show(vdbEx, "Create CLR Stored Procedure");
            }            
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateCLRProcedure method");
            }
            finally
            {
                // Runs on success too, before the result is returned. If a single procedure node
                // is selected, its parent is refilled and the procedures grid shown; otherwise the
                // selected node itself is refilled.
                TreeNode node = mainTreeView.SelectedNode;
                TreeNode parentNode = null;
                bool changed = false;
                if (node.Name.CompareTo(KeyProc) == 0)
                {
                    parentNode = node.Parent;
                    changed = true;
                }
                else
                    parentNode = node;
                parentNode.Nodes.Clear();                
                // A parent keyed KeyProcs is filled as a procedures list; any other key is filled
                // as an assembly node.
                FillTreeViewNode(parentNode.Name == KeyProcs ? TypeOfInfo.ClrProcs : TypeOfInfo.Assembly, parentNode);
                if (changed)
                    //change to the subordinate node
                    ShowInfoGrid(TypeOfInfo.ClrProcs);
            }
            return false;
        }    

        /// <summary>
        /// Deletes a CRL Stored Procedure
        /// </summary>
        /// <param name="sender">contain string procName if is event arg is equal EventArgs.Empty,
        /// otherwise the current selected node will be asked to give a CLR stored procedure's name
        /// </param>   
        /// <param name="e">mode of action type</param> 
        private void DropCLRProc(object sender, EventArgs e)
        {
            // A string sender, as passed by listViewMain_ItemChecked, supplies the name directly.
            // Otherwise the name comes from the selected node, which must be a CLR procedure node.
            string procName = String.Empty;
            if (sender is string)
                procName = sender.ToString();
            else
            {
                if (mainTreeView.SelectedNode == null || mainTreeView.SelectedNode.Name.CompareTo(KeyProc) != 0)
                    return;

                procName = mainTreeView.SelectedNode.Text;
            }
            try
            {
                database.UnregisterClrProcedure(procName);
            }
            catch (VistaDBException vdbEx)
            {
                VistaDBErrorBox.Show(vdbEx, "Delete CLR Stored Procedure");
            }
            finally
            {
                // The refresh runs even when unregistering failed. It mirrors CreateCLRProcedure
                // but always fills the node as a procedures list.
                TreeNode node = mainTreeView.SelectedNode;                
                TreeNode parentNode = null;
                bool changed = false;
                if (node.Name.CompareTo(KeyProc) == 0)
                {
                    parentNode = node.Parent;
                    changed = true;
                }
                else
                    parentNode = node;
                parentNode.Nodes.Clear();
                FillTreeViewNode(TypeOfInfo.ClrProcs, parentNode);
                if(changed)
                //change to the subordinate node
                ShowInfoGrid(TypeOfInfo.ClrProcs);
            }
        }

        #endregion


        /// <summary>
        /// Creates a 'create column' form
        /// </summary>
        private void CreateColumnForm(object sender, EventArgs e)
        {
            // Cleared so that the table form opens in plain alter mode rather than copy mode,
            // which would create a new table on save.
            copySchemaFlag = false;
            CreateTableForm frm = CreateChildForm(TypeOfInfo.Table, true) as CreateTableForm;
            if (frm == null)
                return;

            // The column name is read from the selected node, and the form then selects that
            // column in its list.
            string columnName = mainTreeView.SelectedNode.Text;
            frm.SelectColumn(columnName);
        }

        /// <summary>
        /// Creates a child form with needed properties
        /// </summary>
        /// <param name="formType">Stands for form type</param>
        private Form CreateChildForm(TypeOfInfo formType, bool alter)
        {
            // The title is also the childForms key, so a second request with the same title
            // activates the existing form. Example: asking to alter table Orders twice builds the
            // same title both times and reuses one form.
            string title = String.Empty;

            switch (formType)
            {
                case TypeOfInfo.Table:
                    if (alter)
                        title = (copySchemaFlag ? cmCopyTblStruct.Text : cmAlterTbl.Text) + " - " + FindParent(mainTreeView.SelectedNode, KeyTbl).Text;
                    else
                        title = cmCreateTbl.Text;
                    break;
                case TypeOfInfo.View:
                    title = alter ? alterViewToolStripMenuItem.Text + " - " + mainTreeView.SelectedNode.Text :
                                    createNewVIewToolStripMenuItem.Text;
                    break;
                case TypeOfInfo.Assembly:
                    title = toolStripButtonCreateAss.Text;
                    break;
                case TypeOfInfo.ClrProc:
                    title = toolStripButtonCreateCLR.Text;
                    break;
                case TypeOfInfo.StoredProc:
                    title = alter ? cmAlterSP.Text + " - " + mainTreeView.SelectedNode.Text : "Create Stored Procedure";
                    break;
				case TypeOfInfo.Column:
					title = alter ? cmAlterColumn.Text + " - " + mainTreeView.SelectedNode.Text : cmAddColumn.Text;
					break;
				case TypeOfInfo.Trigger:
					title = "Create New Trigger";
					break;
                case TypeOfInfo.Udfs:
                    title = alter ? cmAlterUdf.Text + " - " + mainTreeView.SelectedNode.Text : cmCreateUdf.Text;
                    break;
				default:
					// Any type not listed throws before a form is built or registered.
					throw new System.NotSupportedException("This method doesn't support creating forms for this formType");
            }

			if (childForms[title] == null)
			{
				Form frm = null;
                Image icon = null;

				switch (formType)
				{
					case TypeOfInfo.Table:
						icon = imageListDBIcons.Images[5];					
                        string tableName = null;
						// The table name follows from where the user clicked: the table node, one
						// level below it, or two levels below it. On the Tables node it stays
						// null, which is only valid in create mode.
						switch (mainTreeView.SelectedNode.Name)
						{
							case KeyTbl:
								tableName = mainTreeView.SelectedNode.Text;
								break;
							case KeyIdxs:
							case KeyConstrs:
							case KeyColumns:
							case KeyFKeys:
								tableName = mainTreeView.SelectedNode.Parent.Text;
								break;							
							case KeyColumn:
							case KeyIdx:
							case KeyConstr:
								tableName = mainTreeView.SelectedNode.Parent.Parent.Text;
                                break;
                            case KeyTbls:
                                break;
							default:
								Debug.Assert(!alter, "Unsupported item selected");
                                break;
						}

						// LoadTableSchema changes currentTableSchema, so the previous value is
						// saved and put back afterwards. The main window keeps its schema while
						// the form gets its own.
						IVistaDBTableSchema prevTableSchema = currentTableSchema;
						IVistaDBTableSchema tblSchema = alter ? LoadTableSchema(tableName, true)
                                    : database.NewTable("NewTable" + (database.GetTableNames().Count + 1).ToString());
                        currentTableSchema = prevTableSchema;
                        frm = new CreateTableForm(new CreateTableDelegate(CreateTable),
						    new AlterTableDelegate(AlterTable), new CloseChildFormDelegate(CloseChildForm),
                            database, tblSchema, IsDbEncrypted, alter);
						frm.ShowInTaskbar = true;
						break;
					case TypeOfInfo.View:
						icon = imageListDBIcons.Images[9];
						CreateViewForm CreateViewFrm = new CreateViewForm(new CreateViewDelegate(CreateView),
							new AlterViewDelefate(AlterView), new TestViewDelegate(TestView), 
							new CloseChildFormDelegate(CloseChildForm), alter);
						if (alter)
						{
							CreateViewFrm.ViewName = mainTreeView.SelectedNode.Text;
							CreateViewFrm.SqlExpression = sqlTextBox.Text;
							// In alter mode the description and aliases are read from rows 5 and 4
							// of the info list and the SQL from sqlTextBox, so the selected view's
							// info must be on screen.
							CreateViewFrm.Description = listViewMain.Items[5].SubItems[1].Text;
							CreateViewFrm.Aliases = listViewMain.Items[4].SubItems[1].Text;
						}
						else
							CreateViewFrm.ViewName = "NewView" + (mainTreeView.Nodes[0].Nodes[2].Nodes.Count + 1).ToString();

                        frm = CreateViewFrm;
						frm.ShowInTaskbar = true;
						break;
					case TypeOfInfo.Assembly:
						icon = imageListDBIcons.Images[10];
						frm = new CreateAsmForm(this);
						frm.ShowInTaskbar = true;
						break;
					case TypeOfInfo.ClrProc:
						icon = imageListDBIcons.Images[11];
						frm = new CreateCLRProcForm(this);
						frm.ShowInTaskbar = true;
						break;                
                #region Modifying Stored Procedure or UDF Forms Handling
                    
                    case TypeOfInfo.StoredProc:
                        icon = imageListDBIcons.Images[11];

                        // init required names
                        string procName = alter ?
                            mainTreeView.SelectedNode.Text :
                            String.Format("NewStoredProcedure{0}",
                            (mainTreeView.Nodes[0].Nodes[4].Nodes[1].Nodes.Count + 1));

                        CreateStoredProcForm createSPForm = new CreateStoredProcForm(
                            new StoredProcApiDelegate(StoredProcsAPI),
                            new CloseChildFormDelegate(CloseChildForm),
                            alter, procName);

                        // Alter Sp code:
                        if (alter)
                        {
                            // get sql body code for selected sp
                            string wholeSql = sqlTextBox.Text;
                            // The body lies between the first BEGIN and the last END, found
                            // without regard to case; +5 skips the word BEGIN. Example: "AS BEGIN
                            // SELECT 1; END" yields " SELECT 1; ", trimmed to "SELECT 1;".
                            int substringStartIndex = wholeSql.ToUpper().IndexOf("BEGIN") + 5;
                            int substringLength = wholeSql.ToUpper().LastIndexOf("END") - substringStartIndex;

                            // Get params, fill with according info:
                            // Create the al list, and add the necessary arg attr objects
                            ArrayList argAttributes = new ArrayList();

                            // The flag is true here and false in the UDF branch; each parameter
                            // name becomes one attribute object for the form.
                            IList storedProcParams = EnumStoredObjectParams(procName, true);
                            foreach (string paramName in storedProcParams)
                            {
                                argAttributes.Add(ReadSPparameterInfo(procName, paramName, true));
                            }
                            createSPForm.SetSpAttributes(argAttributes, wholeSql.Substring(substringStartIndex, substringLength).Trim());
                        }

                        frm = createSPForm;
                        break;

                    case TypeOfInfo.Udfs:
                        icon = imageListDBIcons.Images[11];

                        // init required names
                        string udfName = alter ?
                            mainTreeView.SelectedNode.Text :
                            String.Format("NewUdf{0}",
                            (mainTreeView.Nodes[0].Nodes[4].Nodes[2].Nodes.Count + 1));

                        CreateUdfForm createUdfForm = new CreateUdfForm(
                            new StoredProcApiDelegate(StoredProcsAPI),
                            new CloseChildFormDelegate(CloseChildForm),
                            alter, udfName);

                        // Alter Udf code:
                        if (alter)
                        {
                            // get sql body code for selected sp
                            string wholeSql = sqlTextBox.Text;
                            // Upper-cased once and reused for every keyword search below; the
                            // indexes also apply to wholeSql because both strings have the same
                            // length.
                            string wholeSqlUpper = wholeSql.ToUpper();
                            int substringStartIndex = wholeSqlUpper.IndexOf("BEGIN") + 5;
                            int substringLength = wholeSqlUpper.LastIndexOf("END") - substringStartIndex;

                            // Get params, fill with according info:
                            // Create the al list, and add the necessary arg attr objects
                            ArrayList argAttributes = new ArrayList();

                            IList storedProcParams = EnumStoredObjectParams(udfName, false);
                            foreach (string paramName in storedProcParams)
                            {
                                argAttributes.Add(ReadSPparameterInfo(udfName, paramName, false));
                            }
                            createUdfForm.SetSpAttributes(argAttributes, wholeSql.Substring(substringStartIndex, substringLength).Trim());

                            // return type name conresponding script: Keep in mind!! cannot be OleBinary!
                            substringStartIndex = wholeSqlUpper.IndexOf("RETURNS") + 7;
                            int substringReturnsEnd = wholeSqlUpper.IndexOf(
                                Environment.NewLine+"AS");
                            if (substringReturnsEnd < 0) substringReturnsEnd = wholeSqlUpper.IndexOf("AS");
                            substringLength = substringReturnsEnd - substringStartIndex;                            
                            using (VistaDBConnection connection = new VistaDBConnection(database))
                            using (VistaDBCommand cmd = connection.CreateCommand())
                            {
                                // Asks the catalog for the stored return type. When it reports
                                // Unknown, the text cut from the script is passed instead of the
                                // enum value.
                                cmd.CommandText = "SELECT RETURN_TYPE FROM sp_udf()WHERE Proc_NAME = @procName";
                                cmd.Parameters.AddWithValue("@procName", udfName);
                                VistaDBType returnType = (VistaDBType)cmd.ExecuteScalar();
                                if (returnType == VistaDBType.Unknown)
                                    createUdfForm.SetReturnType(wholeSql.Substring(substringStartIndex, substringLength));
                                else
                                    createUdfForm.SetReturnType(returnType);
                            }                            
                        }

                        frm = createUdfForm;
                        break;
				#endregion
				case TypeOfInfo.Trigger:
					CreateTriggerForm createTriggForm = new CreateTriggerForm(this);
					// The default name counts the registered CLR triggers: with 2, it is
					// NewTrigger3.
					createTriggForm.TriggerName = "NewTrigger" + (database.GetClrTriggers().Count + 1);
					createTriggForm.Tables = new ArrayList(new List<string>(database.GetTableNames()));
					createTriggForm.Assemblies = database.GetAssemblies();
					
					// the code makes the combo-boxes refer to correct object
					TreeNode parent = mainTreeView.SelectedNode.Parent;
					// Opened from a table or assembly node's child, that table or assembly is
					// preselected; a root node has no parent and nothing is preselected.
					if(parent!=null)
					{
						if(parent.Name==KeyTbl)
							createTriggForm.SetActiveTable(parent.Text);
						if(parent.Name==KeyAss)
							createTriggForm.SetActiveAssembly(parent.Text);
					}
					frm = createTriggForm;
					frm.ShowInTaskbar = true;
					break;
				case TypeOfInfo.Column:
					icon = imageListDBIcons.Images[0];
					frm = new ColumnEditForm(this, currentTableSchema, alter ? mainTreeView.SelectedNode.Text : null);
					frm.ShowInTaskbar = true;
					break;
				}				

				// The form is registered under its title, and the Window menu item gets the same
				// text and Name. ShowChildForm looks up the form by that text.
				frm.Text = title;
				childForms.Add(title, frm);
                ToolStripItem item = WndtoolStripMenuItem.DropDownItems.Add(frm.Text, icon, new EventHandler(ShowChildForm));
				item.Name = frm.Text;
				frm.Show();

                return frm;
			}
			else
			{
                // Reuses the open form for this title instead of building a second one.
                Form formtoActivate = (Form)childForms[title];
				formtoActivate.Activate();
                return formtoActivate;			
			}
        }

        
        #region CreatingView
        
        /// <summary>
        /// Builds the view editor directly instead of through CreateChildForm. Its cache key joins
        /// the menu text and the view name with a space.
        /// </summary>
        private void CreateViewForm(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
                return;

            bool alter = false;
            if (item.Text.CompareTo(alterViewToolStripMenuItem.Text) == 0)
            {
                alter = true;
            }
            if (database == null)
                return;
            if (alter && (mainTreeView.SelectedNode == null || mainTreeView.SelectedNode.Name.CompareTo(KeyView) != 0))
                return;

            try
            {
                string text = alter ? alterViewToolStripMenuItem.Text + " " + mainTreeView.SelectedNode.Text
                                    : createNewVIewToolStripMenuItem.Text;
                
                // An existing editor with the same key is activated instead of opening a
                // duplicate.
                if (childForms[text] == null)
                {
                    CreateViewForm createviewform = new CreateViewForm(new CreateViewDelegate(CreateView),
                        new AlterViewDelefate(AlterView), new TestViewDelegate(TestView),
                        new CloseChildFormDelegate(CloseChildForm), alter);
                    createviewform.Text = text;
                    if (alter)
                    {
                        createviewform.ViewName = mainTreeView.SelectedNode.Text;
                        createviewform.SqlExpression = sqlTextBox.Text;
                        createviewform.Description = listViewMain.Items[5].SubItems[1].Text;
                        createviewform.Aliases = listViewMain.Items[4].SubItems[1].Text;
                    }
                    else
                        createviewform.ViewName = "NewView" + (mainTreeView.Nodes[0].Nodes[2].Nodes.Count + 1).ToString();

                    childForms.Add(text, createviewform);
                    ToolStripItem wndItem = WndtoolStripMenuItem.DropDownItems.Add(createviewform.Text, imageListDBIcons.Images[9], new EventHandler(ShowChildForm));
                    wndItem.Name = createviewform.Text;
                    createviewform.Show();
                }
                else
                    ((CreateViewForm)childForms[text]).Activate();
            }
            catch
            {
                Debug.Assert(false, "Unhandled exception raised in the CreateView method");
            }
        }
        #endregion

        private void ShowChildForm(Object sender, EventArgs e)
        {
            // The menu item's text is the childForms key; a form missing from the dictionary is
            // ignored.
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            Form frm = childForms[item.Text] as Form;
            if (frm == null)
                return;
            // Visible is set before activation so a hidden child form appears again.
            frm.Visible = true;
            frm.Activate();
            frm.BringToFront();
        }

        #region Dropping a trigger
        private bool DropTrigger(string triggerName)
		{
			try
			{
				// The trigger's table and assembly are captured before it is unregistered, so the
				// other tree branch can be refreshed afterwards.
				IVistaDBClrTriggerInformation triggerInfo = database.GetClrTriggers()[triggerName];
				if(triggerInfo==null)
				{
					VistaDBErrorBox.Show(new ArgumentException("Trigger doesn't exist"));
					return false;
				}
                string tableName = triggerInfo.TableName;
                string assName = triggerInfo.AssemblyName;
                database.UnregisterClrTrigger(triggerName);

                // A trigger node appears under both its table and its assembly. The grandparent
                // shows which one the selected node sits in, and the other side is refilled: the
                // table under the second root child or the assembly under the assemblies node.
                if (mainTreeView.SelectedNode.Parent.Parent.Name == KeyAss)
                {
                    TreeNode tableNode = GetNodeByText(mainTreeView.Nodes[0].Nodes[1].Nodes, tableName, database.Culture);
                    if (tableNode != null)
                    {
                        tableNode.Nodes.Clear();
                        LoadTableSchema(tableName, true);
                        FillTreeViewNode(TypeOfInfo.Table, tableNode);
                    }
                }
                else
                {
                    TreeNode assNode = GetNodeByText(mainTreeView.Nodes[0].Nodes[4].Nodes[0].Nodes, assName, database.Culture);
                    if (assNode != null)
                    {
                        assNode.Nodes.Clear();
                        FillTreeViewNode(TypeOfInfo.Assembly, assNode);
                    }
                }                
				// The selected node is removed directly instead of refilling its own branch.
				mainTreeView.SelectedNode.Remove();
				return true;
			}
			catch(VistaDBException vdbEx)
			{
				VistaDBErrorBox.Show(vdbEx, "Deleting trigger");
			}
            catch
            {
                Debug.Assert(false, "Unhandled exception in the UnregisterCLRTrigger method");
            }
			return false;
		}
        #endregion
    }
}
