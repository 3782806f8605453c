/*
 * Opens the pane that manages a table's indexes, constraints and foreign keys, sends the many menu
 * and toolbar clicks to their create, drop or modify actions, and rebuilds the tree after such an
 * object changes. ShowTableObjectsManager and ModifyTableObject both set up the shared
 * tableObjectsManagerForm with the database and a table name read from the selected tree node.
 * TableObjectsChanged reloads the table's schema, refills the Relationships node and the table's
 * three list nodes, and then selects a node again. It relies on the selected node still being the
 * one the change started from.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DBASampleTool
{
    public partial class MainForm
    {
        #region Indexes, constraints and foreign keys

        /// <summary>
        /// The selected node is taken to be a list node directly under a table node, so Parent.Text
        /// is the table name. currentInfo is set first because PaneTable reads it to decide what
        /// the pane prints.
        /// </summary>
        private void ShowTableObjectsManager(TypeOfInfo type)
        {
            currentInfo = type;
            tableObjectsManagerForm.InitializeForm(type, database, mainTreeView.SelectedNode.Parent.Text, false, ReadOnly);
            ShowPane(tableObjectsManagerForm);
        }

        // Modify Constraint / Modify Foreign Key on a node of a table or of Relationships
        private void ModifyTableObject(TypeOfInfo type)
        {
            TreeNode node = mainTreeView.SelectedNode;
            // A node under Relationships has a relationship name as its text, so its table is that
            // relationship's ForeignTable. Any other node sits two levels below its table (table,
            // then list, then object), hence Parent.Parent.
            string tableName = node.Parent.Name == KeyRels ? database.Relationships[node.Text].ForeignTable : node.Parent.Parent.Text;
            tableObjectsManagerForm.InitializeForm(type, database, tableName, true, ReadOnly);
            // The object is selected by its node text before Modify is called.
            tableObjectsManagerForm.SelectCurrentObject(node.Text);
            tableObjectsManagerForm.Modify();
        }

        /// <summary>
        /// After a table's index, constraint or foreign key changed: refills its nodes and Relationships, and selects
        /// the changed object (by name) where the selected node was, or the node that lists it.
        /// </summary>
        internal void TableObjectsChanged(string tableName, string name)
        {
            // The schema is reloaded before any node is cleared or refilled.
            LoadTableSchema(tableName, true);
            TreeNode root = mainTreeView.Nodes[0], selected = mainTreeView.SelectedNode;
            // When a single index, constraint or relation node is selected, its parent list node
            // is kept for reselection. That list node survives the Clear below, which removes only
            // its children.
            TreeNode list = selected.Name == KeyIdx || selected.Name == KeyConstr || selected.Name == KeyRel ? selected.Parent : selected;
            // If no table node has this text, only the Relationships node is refilled.
            TreeNode table = GetNodeByText(root.Nodes[KeyTbls].Nodes, tableName, database.Culture);
            ArrayList lists = new ArrayList();
            lists.Add(root.Nodes[KeyRels]);
            if (table != null)
                lists.AddRange(new TreeNode[] { table.Nodes[KeyIdxs], table.Nodes[KeyConstrs], table.Nodes[KeyFKeys] });
            foreach (TreeNode node in lists)
            {
                node.Nodes.Clear();
                // parentKeys and parentTypes are parallel arrays: the position of the node's name
                // in parentKeys picks the TypeOfInfo used to refill it.
                FillTreeViewNode(parentTypes[Array.IndexOf(parentKeys, node.Name)], node);
            }
            // With name null, or with the list itself selected, the list is selected. Otherwise
            // the changed object is looked up by name among the refilled children, and a failed
            // lookup also falls back to the list. For example, after renaming index IX_A to IX_B
            // with IX_A selected, IX_B under Indexes gets selected.
            TreeNode changed = name == null || list == selected ? null : GetNodeByText(list.Nodes, name, database.Culture);
            mainTreeView.SelectedNode = changed == null ? list : changed;
            OnSelectedNode(true);
        }

        /// <summary>
        /// Several menu items and toolbar buttons share each action, so these handlers only forward
        /// to CreateIndex, DropIndex, CreateConstraint, ModifyTableObject, DropConstraint, CreateFK
        /// or DropFK.
        /// </summary>
        private void createNewIndexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateIndex();
        }

        private void toolStripMngIndexButton_Click(object sender, EventArgs e)
        {
            CreateIndex();
        }

        private void toolStripMenuItem8_Click(object sender, EventArgs e)
        {
            CreateIndex();
        }

        private void DelIndexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DropIndex();
        }

        private void toolStripDelIndex_Click(object sender, EventArgs e)
        {
            DropIndex();
        }

        private void toolStripMenuItemdelIndex_Click(object sender, EventArgs e)
        {
            DropIndex();
        }

        private void manageConstraintsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateConstraint();
        }

        private void toolStripMngConstraintsButton_Click(object sender, EventArgs e)
        {
            CreateConstraint();
        }

        private void cmAlterConstr_Click(object sender, EventArgs e)
        {
            ModifyTableObject(TypeOfInfo.Constraints);
        }

        private void deleteConstraintToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DropConstraint();
        }

        private void toolStripDelConstraint_Click(object sender, EventArgs e)
        {
            DropConstraint();
        }

        private void CreateFKMenuItem_Click(object sender, EventArgs e)
        {
            CreateFK();
        }

        private void toolStripMngFKButton_Click(object sender, EventArgs e)
        {
            CreateFK();
        }

        private void cmAlterFK_Click(object sender, EventArgs e)
        {
            ModifyTableObject(TypeOfInfo.ForeignKeys);
        }

        private void deleteFKToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DropFK();
        }

        private void toolStripDelFK_Click(object sender, EventArgs e)
        {
            DropFK();
        }

        #endregion
    }
}
