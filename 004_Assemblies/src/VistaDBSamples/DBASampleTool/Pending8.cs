// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;
using System.Windows.Forms;

namespace DBASampleTool
{
    public class CreateViewForm : Form
    {
        public CreateViewForm(CreateViewDelegate createView, AlterViewDelefate alterView, TestViewDelegate testView,
            CloseChildFormDelegate closeForm, bool alter) { }
        public string ViewName { get; set; }
        public string SqlExpression { get; set; }
        public string Description { get; set; }
        public string Aliases { get; set; }
    }

    public partial class MainForm
    {
        private void ShowViewDataGrid() { }
        private void cmRenameView_Click(object sender, EventArgs e) { }
        private void mainTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) { }
    }
}
