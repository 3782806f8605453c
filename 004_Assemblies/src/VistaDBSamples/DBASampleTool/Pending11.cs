// PLACEHOLDER: declared so that the program builds; its issue replaces every member here and deletes this file.
using System;

namespace DBASampleTool
{
    public partial class MainForm
    {
        private void databasePropertiesToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void encryptionSettingsToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void xMLImportAndExportToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void printMainWindowToolStripMenuItem_Click(object sender, EventArgs e) { }
    }
}
