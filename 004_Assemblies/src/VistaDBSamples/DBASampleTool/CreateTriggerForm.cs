/*
 * Collects a trigger name, table, assembly method, after-insert/update/delete actions and
 * description, and hands them to MainForm.CreateTrigger when the base ChildForm applies. The
 * caller fills Tables and Assemblies and may preselect items with SetActiveTable and
 * SetActiveAssembly. Picking an assembly reloads the method list from the stored assembly
 * collection. Apply checks the input and combines the checked boxes into TriggerAction flags
 * before making the call.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;

namespace DBASampleTool
{
    /// <summary>
    /// Registers a method of an assembly as a CLR trigger on a table, for the chosen actions.
    /// </summary>
    public class CreateTriggerForm : ChildForm
    {
        internal readonly TextBox nameTextBox = new TextBox();
        internal readonly ComboBox tableComboBox = new ComboBox();
        internal readonly ComboBox assemblyComboBox = new ComboBox();
        internal readonly ComboBox methodComboBox = new ComboBox();
        internal readonly CheckBox insertCheckBox = new CheckBox();
        internal readonly CheckBox updateCheckBox = new CheckBox();
        internal readonly CheckBox deleteCheckBox = new CheckBox();
        internal readonly TextBox descriptionTextBox = new TextBox();
        private readonly MainForm mainForm;
        /// <summary>
        /// Kept by the Assemblies setter so the assembly-change handler can look up the chosen
        /// assembly's procedures by name.
        /// </summary>
        private IVistaDBAssemblyCollection assemblies;

        public CreateTriggerForm(MainForm mainForm) : base("CreateTriggerForm", mainForm.CloseChildForm, 460, 235)
        {
            this.mainForm = mainForm;
            // Drop-down lists only, so the user cannot type free text and SelectedItem is a listed
            // string or null.
            tableComboBox.DropDownStyle = assemblyComboBox.DropDownStyle = methodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            AddRow(0, "Trigger name:", nameTextBox, 200);
            AddRow(1, "Table:", tableComboBox, 200);
            AddRow(2, "Assembly:", assemblyComboBox, 200);
            AddRow(3, "Method:", methodComboBox, 335);
            FlowLayoutPanel actions = new FlowLayoutPanel();
            insertCheckBox.Text = "After insert";
            updateCheckBox.Text = "After update";
            deleteCheckBox.Text = "After delete";
            // Insert starts checked, so a new trigger has an action unless the user clears it.
            insertCheckBox.Checked = true;
            actions.Controls.AddRange(new Control[] { insertCheckBox, updateCheckBox, deleteCheckBox });
            AddRow(4, "Actions:", actions, 335);
            actions.Height = 28;
            AddRow(5, "Description:", descriptionTextBox, 335);
            // Any later selection change, including the one made by the Assemblies setter, refills
            // the method list through this handler.
            assemblyComboBox.SelectedIndexChanged += new EventHandler(assemblyComboBox_SelectedIndexChanged);
        }

        private void assemblyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing first stops methods of the previously chosen assembly from staying in the
            // list. Each method is listed by FullHostedName, the same string Apply passes on, and
            // the first one is preselected when the assembly has any.
            methodComboBox.Items.Clear();
            foreach (IVistaDBClrProcedureInformation method in assemblies[(string)assemblyComboBox.SelectedItem].Procedures)
                methodComboBox.Items.Add(method.FullHostedName);
            if (methodComboBox.Items.Count > 0)
                methodComboBox.SelectedIndex = 0;
        }

        public string TriggerName
        {
            get { return nameTextBox.Text.Trim(); }
            set { nameTextBox.Text = value; }
        }

        public ArrayList Tables
        {
            set
            {
                // Adds to the items already present rather than replacing them, and selects the
                // first table when the given list is not empty.
                tableComboBox.Items.AddRange(value.ToArray());
                if (value.Count > 0)
                    tableComboBox.SelectedIndex = 0;
            }
        }

        public IVistaDBAssemblyCollection Assemblies
        {
            set
            {
                // Stored before the items are added and index 0 is selected, because that
                // selection fires the handler, which indexes this collection.
                assemblies = value;
                foreach (IVistaDBAssemblyInformation assembly in value)
                    assemblyComboBox.Items.Add(assembly.Name);
                if (value.Count > 0)
                    assemblyComboBox.SelectedIndex = 0;
            }
        }

        public void SetActiveTable(string tableName)
        {
            tableComboBox.SelectedItem = tableName;
        }

        public void SetActiveAssembly(string assemblyName)
        {
            // When this changes the selection, the handler also refills the methods for that
            // assembly.
            assemblyComboBox.SelectedItem = assemblyName;
        }

        protected override bool Apply()
        {
            // An empty or blank name shows a warning and returns false.
            if (TriggerName.Length == 0)
            {
                MessageBox.Show(this, "Enter a name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Each checked box adds its flag. For example, insert and delete checked give
            // AfterInsert | AfterDelete, and no boxes checked gives 0.
            TriggerAction action = (insertCheckBox.Checked ? TriggerAction.AfterInsert : 0) | (updateCheckBox.Checked ? TriggerAction.AfterUpdate : 0)
                | (deleteCheckBox.Checked ? TriggerAction.AfterDelete : 0);
            // With no action, no method or no table, the result is false without a message;
            // otherwise it is whatever MainForm.CreateTrigger returns.
            return action != 0 && methodComboBox.SelectedItem != null && tableComboBox.SelectedItem != null
                && mainForm.CreateTrigger(TriggerName, (string)methodComboBox.SelectedItem, (string)assemblyComboBox.SelectedItem,
                    (string)tableComboBox.SelectedItem, action, descriptionTextBox.Text.Trim());
        }
    }
}
