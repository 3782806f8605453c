// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;

namespace DBASampleTool
{
    public partial class MainForm
    {
        private void ShowSQLWnd() { }
        private void ShowDataWnd() { }
        private void newQueryToolStripMenuItem_Click_1(object sender, EventArgs e) { }
        private void loadQueryToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void saveQueryToolStripMenuItem_Click_1(object sender, EventArgs e) { }
        private void toolStripButtonNewQuery_Click(object sender, EventArgs e) { }
        private void toolStripButtonOpenQuery_Click(object sender, EventArgs e) { }
        private void toolStripButtonSaveSQL_Click(object sender, EventArgs e) { }
        private void openDatabaseConfigurationToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void saveConfigurationToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void saveConfigurationAsToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void toolStripButton2_Click_1(object sender, EventArgs e) { }
        private void toolStripButton3_Click_1(object sender, EventArgs e) { }
        private void toolStripButton4_Click_1(object sender, EventArgs e) { }
    }
}
