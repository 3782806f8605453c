// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;
using System.Windows.Forms;
using VistaDB.DDA;

namespace DBASampleTool
{
    public class TableObjectsManagerForm : Form
    {
        public TableObjectsManagerForm(MainForm mainForm) { }
        public void InitializeForm(TypeOfInfo type, IVistaDBDatabase database, string tableName, bool alter, bool readOnly) { }
        public void SelectCurrentObject(string name) { }
        public void Add() { }
        public void Modify() { }
        public void Delete(IVistaDBDatabase database, string tableName, string name, TypeOfInfo type) { }
    }

    public partial class MainForm
    {
        private void ShowTableObjectsManager(TypeOfInfo type) { }
        private void CreateFKMenuItem_Click(object sender, EventArgs e) { }
        private void DelIndexToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void cmAlterConstr_Click(object sender, EventArgs e) { }
        private void cmAlterFK_Click(object sender, EventArgs e) { }
        private void createNewIndexToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void deleteConstraintToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void deleteFKToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void manageConstraintsToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void toolStripDelConstraint_Click(object sender, EventArgs e) { }
        private void toolStripDelFK_Click(object sender, EventArgs e) { }
        private void toolStripDelIndex_Click(object sender, EventArgs e) { }
        private void toolStripMenuItem8_Click(object sender, EventArgs e) { }
        private void toolStripMenuItemdelIndex_Click(object sender, EventArgs e) { }
        private void toolStripMngConstraintsButton_Click(object sender, EventArgs e) { }
        private void toolStripMngFKButton_Click(object sender, EventArgs e) { }
        private void toolStripMngIndexButton_Click(object sender, EventArgs e) { }
    }
}
