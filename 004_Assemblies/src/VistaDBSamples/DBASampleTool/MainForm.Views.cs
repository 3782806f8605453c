/*
 * Shows the rows of a view in a read-only grid and lets a view be renamed by editing its label in
 * the tree. The grid is created on first use and kept in viewDataGrid, which PaneTable also prints
 * from. A rename goes through three handlers: cmRenameView_Click turns on label editing and starts
 * the edit, BeforeLabelEdit refuses edits on any node that is not a view, and AfterLabelEdit turns
 * editing off, discards the tree's own label change and, after RenameView succeeds, refills the
 * Views node and selects the view by its new name.
 */
using System;
using System.Windows.Forms;

namespace DBASampleTool
{
    public partial class MainForm
    {
        internal DataGridView viewDataGrid;

        /// <summary>
        /// Shows the rows of the view whose Data node is selected in a read-only grid.
        /// </summary>
        private void ShowViewDataGrid()
        {
            if (viewDataGrid == null)
            {
                // The grid is built only once and reused for each view shown afterwards.
                viewDataGrid = new DataGridView();
                viewDataGrid.Name = "viewDataGrid";
                viewDataGrid.ReadOnly = true;
                viewDataGrid.AllowUserToAddRows = viewDataGrid.AllowUserToDeleteRows = false;
                viewDataGrid.DataError += GridDataError;
            }
            ShowPane(viewDataGrid);
            // The selected node is the view's Data node, so its parent's text is the view name.
            viewDataGrid.DataSource = LoadViewsInformation(mainTreeView.SelectedNode.Parent.Text, true);
        }

        private void cmRenameView_Click(object sender, EventArgs e)
        {
            TreeNode node = mainTreeView.SelectedNode;
            if (database == null || node == null || node.Name != KeyView)
                return;
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // renames.
            mainTreeView.BeforeLabelEdit -= mainTreeView_BeforeLabelEdit;
            mainTreeView.BeforeLabelEdit += mainTreeView_BeforeLabelEdit;
            mainTreeView.LabelEdit = true;
            node.BeginEdit();
        }

        // Mono raises no AfterLabelEdit for a cancelled edit; the label edit left on ends at the first node that is not a view
        private void mainTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Name == KeyView)
                return;
            e.CancelEdit = true;
            mainTreeView.LabelEdit = false;
        }

        private void mainTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            mainTreeView.LabelEdit = false;
            // The tree's own label change is always cancelled. The new name shows up only through
            // the refill, and only after RenameView succeeds.
            e.CancelEdit = true;
            string name = e.Label == null ? null : e.Label.Trim();
            // The name is trimmed first, and an empty or unchanged name does nothing.
            if (string.IsNullOrEmpty(name) || name == e.Node.Text || !RenameView(e.Node.Text, name))
                return;
            TreeNode views = e.Node.Parent;
            views.Nodes.Clear();
            FillTreeViewNode(TypeOfInfo.Views, views);
            mainTreeView.SelectedNode = GetNodeByText(views.Nodes, name, database.Culture);
        }
    }
}
