/*
 * Dialog listing the methods of the selected assembly that MainForm.ClrProcsToRegister returns.
 * Each list item's Tag holds its CLRProcInfo. The event handlers write check state, name and
 * description straight into those objects, so Apply reads the objects and not the cells. Apply
 * registers each checked method through MainForm.CreateCLRProcedure. A method that succeeds is
 * dropped from both procs and the list; one that fails stays, and the form stays open.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Lists the methods of the selected assembly that are not registered yet; registers the checked ones
    /// as CLR procedures (the name and description can be edited first).
    /// </summary>
    public class CreateCLRProcForm : ChildForm
    {
        internal readonly ListView procsListView = new ListView();
        internal readonly TextBox descriptionTextBox = new TextBox();
        private readonly MainForm mainForm;
        private readonly string assemblyName;
        /// <summary>
        /// The list items share these objects through their Tags, and Apply removes registered ones
        /// by full hosted name.
        /// </summary>
        private readonly CLRProcInfoList procs;

        public CreateCLRProcForm(MainForm mainForm) : base("CreateCLRProcForm", mainForm.CloseChildForm, 700, 330)
        {
            this.mainForm = mainForm;
            assemblyName = mainForm.SelectedAssembly();
            procs = mainForm.ClrProcsToRegister(assemblyName);

            Label label = new Label();
            label.Text = "Assembly " + assemblyName + ": check the methods to register, click a name to edit it.";
            label.SetBounds(10, 10, 680, 20);
            procsListView.SetBounds(10, 35, 680, 205);
            procsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            procsListView.View = View.Details;
            procsListView.CheckBoxes = procsListView.LabelEdit = procsListView.FullRowSelect = true;
            procsListView.HideSelection = false;
            procsListView.Columns.Add("Name", 150);
            procsListView.Columns.Add("Full Hosted Name", 200);
            procsListView.Columns.Add("Signature", 200);
            // A width of -2 makes this last column size to its header and fill the rest of the
            // list.
            procsListView.Columns.Add("Description", -2);
            foreach (CLRProcInfo info in procs)
            {
                ListViewItem item = procsListView.Items.Add(info.Name);
                item.SubItems.Add(info.FullHostedName);
                item.SubItems.Add(info.Signature);
                item.SubItems.Add(info.Description);
                item.Checked = info.Checked;
                item.Tag = info;
            }
            // The handlers are attached only after the items are filled, so setting item.Checked
            // during the fill raises no handler.
            procsListView.ItemChecked += new ItemCheckedEventHandler(procsListView_ItemChecked);
            procsListView.AfterLabelEdit += new LabelEditEventHandler(procsListView_AfterLabelEdit);
            procsListView.SelectedIndexChanged += new EventHandler(procsListView_SelectedIndexChanged);
            descriptionTextBox.TextChanged += new EventHandler(descriptionTextBox_TextChanged);
            descriptionTextBox.Enabled = false;
            Controls.AddRange(new Control[] { label, procsListView });
            AddRow(8, "Description:", descriptionTextBox, 575).Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            descriptionTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        private void procsListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ((CLRProcInfo)e.Item.Tag).Checked = e.Item.Checked;
        }

        private void procsListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // A null or empty label leaves the stored name unchanged.
            if (!string.IsNullOrEmpty(e.Label))
                ((CLRProcInfo)procsListView.Items[e.Item].Tag).Name = e.Label;
        }

        private void procsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The description is editable only while exactly one item is selected. Otherwise the
            // box is cleared and disabled. Setting Text raises TextChanged, and that handler
            // returns at once unless exactly one item is selected.
            descriptionTextBox.Enabled = procsListView.SelectedItems.Count == 1;
            descriptionTextBox.Text = descriptionTextBox.Enabled ? ((CLRProcInfo)procsListView.SelectedItems[0].Tag).Description : null;
        }

        private void descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            if (procsListView.SelectedItems.Count != 1)
                return;
            // The text goes both into the info object and into the visible Description cell, which
            // is sub item 3.
            ListViewItem item = procsListView.SelectedItems[0];
            ((CLRProcInfo)item.Tag).Description = item.SubItems[3].Text = descriptionTextBox.Text;
        }

        protected override bool Apply()
        {
            mainForm.SelectAssemblyNode(assemblyName);
            bool done = true;
            // The loop walks an ArrayList copy because item.Remove() changes Items while it runs.
            foreach (ListViewItem item in new ArrayList(procsListView.Items))
            {
                CLRProcInfo info = (CLRProcInfo)item.Tag;
                if (!info.Checked)
                    continue;
                if (mainForm.CreateCLRProcedure(info.Name, info.FullHostedName, assemblyName, info.Description))
                {
                    procs.DropByFullName(info.FullHostedName);
                    item.Remove();
                }
                else
                    done = false;
            }
            // Returns false if any registration failed, which keeps the form open with the failed
            // rows still listed and checked.
            return done;
        }
    }
}
