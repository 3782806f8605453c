/*
 * Tree and list handlers on the main form for CLR assemblies, triggers, stored procedures and
 * UDFs. Assembly helpers find the assembly above a tree selection or select an assembly node by
 * name. ClrProcsToRegister compares an assembly's methods with the CLR procedures already
 * registered. The create, alter and drop commands open child forms or drop the selected object,
 * asking for confirmation before dropping a trigger.
 */
using System;
using System.Windows.Forms;
using VistaDB.DDA;

namespace DBASampleTool
{
    public partial class MainForm
    {
        #region CLR procedures and triggers

        /// <summary>
        /// The name of the assembly the selected node belongs to.
        /// </summary>
        internal string SelectedAssembly()
        {
            // Walks up from the selection to the assembly node, so a node below it also yields the
            // assembly's name; returns null when no such parent is found.
            TreeNode node = FindParent(mainTreeView.SelectedNode, KeyAss);
            return node == null ? null : node.Text;
        }

        internal void SelectAssemblyNode(string assemblyName)
        {
            // Looks only under the root's Programmability, then Assemblies, branch and matches
            // text using the database's culture. An unknown name leaves the selection as it is.
            TreeNode node = GetNodeByText(mainTreeView.Nodes[0].Nodes[KeyProgrammability].Nodes[KeyAssms].Nodes, assemblyName, database.Culture);
            if (node != null)
                mainTreeView.SelectedNode = node;
        }

        /// <summary>
        /// The methods of an assembly that no CLR procedure is registered on.
        /// </summary>
        internal CLRProcInfoList ClrProcsToRegister(string assemblyName)
        {
            CLRProcInfoList list = new CLRProcInfoList();
            // A null name, or one not in the database, gives an empty list.
            IVistaDBAssemblyInformation assembly = assemblyName == null ? null : database.GetAssemblies()[assemblyName];
            if (assembly == null)
                return list;
            IVistaDBClrProcedureCollection registered = database.GetClrProcedures();
            foreach (IVistaDBClrProcedureInformation proc in assembly.Procedures)
            {
                bool found = false;
                foreach (IVistaDBClrProcedureInformation p in registered)
                {
                    // A method counts as registered when some procedure has the same assembly
                    // name, compared by NameComparison, and exactly the same FullHostedName. For
                    // example, methods F and G with only F registered give a list holding G.
                    if (NameComparison(p.AssemblyName, assemblyName) == 0 && p.FullHostedName == proc.FullHostedName)
                        found = true;
                }
                if (!found)
                    list.Add(GetCLRFromHostedName(proc.FullHostedName), proc.FullHostedName, proc.Signature, proc.Description, null);
            }
            return list;
        }

        private void CreateTriggerForm(object sender, EventArgs e)
        {
            // Does nothing when no database is open; false is passed as with the other create
            // commands.
            if (database != null)
                CreateChildForm(TypeOfInfo.Trigger, false);
        }

        private void cmDropTrigger_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            // Acts only on a trigger node; any other selection is ignored.
            if (node == null || node.Name != KeyTrigger)
                return;
            if (MessageBox.Show("Drop trigger " + node.Text + "?", WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                DropTrigger(node.Text);
        }

        // the name of a CLR procedure (the only list with LabelEdit) can be edited before it is registered (checked)
        private void listViewMain_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (listViewMain.Items[e.Item].Checked)
                e.CancelEdit = true;
        }

        private void listViewMain_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 starts editing only in a list that allows label edits and has a focused item, and
            // BeforeLabelEdit may still cancel it.
            if (e.KeyCode == Keys.F2 && listViewMain.LabelEdit && listViewMain.FocusedItem != null)
                listViewMain.FocusedItem.BeginEdit();
        }

        #endregion

        #region Stored procedures and UDFs

        private void cmCreateUdf_Click(object sender, EventArgs e)
        {
            CreateChildForm(TypeOfInfo.Udfs, false);
        }

        private void cmAlterUdf_Click(object sender, EventArgs e)
        {
            CreateChildForm(TypeOfInfo.Udfs, true);
        }

        private void cmDropUdf_Click(object sender, EventArgs e)
        {
            // The second argument chooses the kind of object: false for a UDF here, true for a
            // stored procedure below.
            DropStoredObject(mainTreeView.SelectedNode.Text, false);
        }

        private void cmDropSp_Click(object sender, EventArgs e)
        {
            DropStoredObject(mainTreeView.SelectedNode.Text, true);
        }

        #endregion
    }
}
