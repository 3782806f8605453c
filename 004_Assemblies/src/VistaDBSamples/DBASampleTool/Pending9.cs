// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;
using System.Collections;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;

namespace DBASampleTool
{
    public class CreateAsmForm : Form
    {
        public CreateAsmForm(MainForm mainForm) { }
    }

    public class CreateCLRProcForm : Form
    {
        public CreateCLRProcForm(MainForm mainForm) { }
    }

    public class CreateTriggerForm : Form
    {
        public CreateTriggerForm(MainForm mainForm) { }
        public string TriggerName { get; set; }
        public ArrayList Tables { get; set; }
        public IVistaDBAssemblyCollection Assemblies { get; set; }
        public void SetActiveTable(string tableName) { }
        public void SetActiveAssembly(string assemblyName) { }
    }

    public class CreateStoredProcForm : Form
    {
        public CreateStoredProcForm(StoredProcApiDelegate api, CloseChildFormDelegate closeForm, bool alter, string name) { }
        public void SetSpAttributes(ArrayList parameters, string body) { }
    }

    public class CreateUdfForm : CreateStoredProcForm
    {
        public CreateUdfForm(StoredProcApiDelegate api, CloseChildFormDelegate closeForm, bool alter, string name) : base(api, closeForm, alter, name) { }
        public void SetReturnType(string returnType) { }
        public void SetReturnType(VistaDBType returnType) { }
    }

    public partial class MainForm
    {
        private void CreateTriggerForm(object sender, EventArgs e) { }
        private void cmDropTrigger_Click(object sender, EventArgs e) { }
        private void cmCreateUdf_Click(object sender, EventArgs e) { }
        private void cmAlterUdf_Click(object sender, EventArgs e) { }
        private void cmDropUdf_Click(object sender, EventArgs e) { }
        private void cmDropSp_Click(object sender, EventArgs e) { }
        private void listViewMain_BeforeLabelEdit(object sender, LabelEditEventArgs e) { }
        private void listViewMain_KeyDown(object sender, KeyEventArgs e) { }
    }
}
