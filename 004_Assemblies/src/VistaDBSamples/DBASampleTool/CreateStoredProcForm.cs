/*
 * Builds the text of a CREATE or ALTER statement from the name box, the parameter grid and the
 * body box. Apply hands that text to the api delegate, whose result decides whether the form
 * closes. SetSpAttributes fills the grid and body for an existing routine. CreateUdfForm overrides
 * the virtual Kind and Returns properties, which Apply reads to switch to a FUNCTION with a
 * parenthesised parameter list and a RETURNS clause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using VistaDB;

namespace DBASampleTool
{
    /// <summary>
    /// Writes a stored procedure (name, parameters and body) as a CREATE or ALTER PROCEDURE statement.
    /// </summary>
    public class CreateStoredProcForm : ChildForm
    {
        /// <summary>
        /// Built once for the type, and shared by the parameter Type column and the UDF return type
        /// box.
        /// </summary>
        protected static readonly string[] TypeNames = GetTypeNames();
        internal readonly TextBox nameTextBox = new TextBox();
        internal readonly DataGridView parametersGrid = new DataGridView();
        internal readonly Button newParameterButton = new Button();
        internal readonly TextBox bodyTextBox = new TextBox();
        private readonly StoredProcApiDelegate api;
        /// <summary>
        /// When true, the name box is read-only and the statement starts with ALTER.
        /// </summary>
        private readonly bool alter;

        public CreateStoredProcForm(StoredProcApiDelegate api, CloseChildFormDelegate closeForm, bool alter, string name)
            : base("CreateStoredProcForm", closeForm, 560, 450)
        {
            this.api = api;
            this.alter = alter;
            AddRow(0, "Name:", nameTextBox, 200);
            nameTextBox.Text = name;
            nameTextBox.ReadOnly = alter;

            // Grid column order is 0 Name, 1 Type, 2 Direction, 3 Default. Apply and
            // SetSpAttributes address cells by these positions.
            AddRow(1, "Parameters:", parametersGrid, 435);
            parametersGrid.Height = 140;
            parametersGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            parametersGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            parametersGrid.Columns.Add("ParamName", "Name");
            DataGridViewComboBoxColumn type = new DataGridViewComboBoxColumn();
            type.HeaderText = "Type";
            type.Items.AddRange(TypeNames);
            DataGridViewComboBoxColumn direction = new DataGridViewComboBoxColumn();
            direction.HeaderText = "Direction";
            direction.Items.AddRange("In", "Out");
            parametersGrid.Columns.AddRange(type, direction);
            parametersGrid.Columns.Add("ParamDefault", "Default");
            parametersGrid.AllowUserToAddRows = false;
            newParameterButton.Text = "New parameter";
            newParameterButton.SetBounds(10, 70, 100, 25);
            newParameterButton.Click += new EventHandler(newParameterButton_Click);
            Controls.Add(newParameterButton);

            AddRow(6, "Body:", bodyTextBox, 435);
            bodyTextBox.Multiline = bodyTextBox.AcceptsReturn = bodyTextBox.AcceptsTab = true;
            bodyTextBox.ScrollBars = ScrollBars.Both;
            bodyTextBox.Height = 225;
            bodyTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// Returns every VistaDBType name except "Unknown", in the order Enum.GetNames gives them.
        /// </summary>
        private static string[] GetTypeNames()
        {
            List<string> names = new List<string>();
            foreach (string name in Enum.GetNames(typeof(VistaDBType)))
            {
                if (name != "Unknown")
                    names.Add(name);
            }
            return names.ToArray();
        }

        // a parameter is added by the button, with the type and direction a new one takes: Mono's grid shows no defaults in its new-row line
        private void newParameterButton_Click(object sender, EventArgs e)
        {
            // Commits a pending cell edit before the new row is added.
            parametersGrid.EndEdit();
            int row = parametersGrid.Rows.Add(null, "Int", "In", null);
            parametersGrid.CurrentCell = parametersGrid.Rows[row].Cells[0];
            parametersGrid.Focus();
        }

        public void SetSpAttributes(ArrayList parameters, string body)
        {
            foreach (VistaDBParameterInformation p in parameters)
                parametersGrid.Rows.Add(p.Name, p.Type == VistaDBType.Unknown ? null : p.Type.ToString(), p.OutParameter ? "Out" : "In", p.DefaultValue);
            bodyTextBox.Text = body;
        }

        protected virtual string Kind
        {
            get { return "PROCEDURE"; }
        }

        protected virtual string Returns
        {
            get { return null; }
        }

        protected override bool Apply()
        {
            string name = nameTextBox.Text.Trim(), nl = Environment.NewLine;
            List<string> parameters = new List<string>();
            foreach (DataGridViewRow row in parametersGrid.Rows)
            {
                // Convert.ToString turns a null cell into "", so empty cells trim safely.
                string param = Convert.ToString(row.Cells[0].Value).Trim(), value = Convert.ToString(row.Cells[3].Value).Trim();
                // A row with a blank name is skipped, whatever its other cells hold.
                if (row.IsNewRow || param.Length == 0)
                    continue;
                // The parameter name gets an "@" prefix when it lacks one. For example, name "id",
                // type Int, default "5" and direction Out give "@id Int = 5 OUTPUT".
                parameters.Add((param.StartsWith("@") ? param : "@" + param) + " " + row.Cells[1].Value + (value.Length > 0 ? " = " + value : "")
                    + ("Out".Equals(row.Cells[2].Value) ? " OUTPUT" : ""));
            }
            string list = string.Join("," + nl + "\t", parameters);
            // The name is bracketed, with "]" doubled. With Returns null, a procedure with
            // parameters a and b reads "CREATE PROCEDURE [p]", then "\t@a Int,", then "\t@b Int",
            // then AS, BEGIN, the body and END on separate lines. With Returns "Int", a function
            // reads "CREATE FUNCTION [f](@a Int)" followed by a "RETURNS Int" line.
            return api((alter ? "ALTER " : "CREATE ") + Kind + " [" + name.Replace("]", "]]") + "]"
                + (Returns == null ? (parameters.Count > 0 ? nl + "\t" + list : "") : "(" + list + ")" + nl + "RETURNS " + Returns)
                + nl + "AS" + nl + "BEGIN" + nl + bodyTextBox.Text.Trim() + nl + "END");
        }
    }

    /// <summary>
    /// Writes a UDF (name, parameters, return type and body) as a CREATE or ALTER FUNCTION statement.
    /// </summary>
    public class CreateUdfForm : CreateStoredProcForm
    {
        internal readonly ComboBox returnTypeComboBox = new ComboBox();

        /// <summary>
        /// The base constructor builds the whole form, and the return type box is added to row 0,
        /// to the right of the name.
        /// </summary>
        public CreateUdfForm(StoredProcApiDelegate api, CloseChildFormDelegate closeForm, bool alter, string name)
            : base(api, closeForm, alter, name)
        {
            Name = "CreateUdfForm";
            Label label = new Label();
            label.Text = "Returns:";
            label.SetBounds(330, 13, 60, 20);
            returnTypeComboBox.SetBounds(395, 10, 155, 22);
            returnTypeComboBox.Items.AddRange(TypeNames);
            returnTypeComboBox.Text = "Int";
            Controls.AddRange(new Control[] { label, returnTypeComboBox });
        }

        public void SetReturnType(string returnType)
        {
            // The string overload trims its text, while the VistaDBType overload below shows the
            // enum name.
            returnTypeComboBox.Text = returnType.Trim();
        }

        public void SetReturnType(VistaDBType returnType)
        {
            returnTypeComboBox.Text = returnType.ToString();
        }

        protected override string Kind
        {
            get { return "FUNCTION"; }
        }

        /// <summary>
        /// The trimmed combo box text is never null, so Apply always uses the function layout for
        /// this form, even when the text is empty.
        /// </summary>
        protected override string Returns
        {
            get { return returnTypeComboBox.Text.Trim(); }
        }
    }
}
