/*
 * Dialog for a view's name, description, column aliases and SELECT text; all database work goes
 * through the four delegates given to the constructor. OK calls alterView or createView, depending
 * on the alter flag, and closes the form only on success. Test runs the SELECT through testView
 * and shows the row count. Every close reports the form's title through closeForm, and in alter
 * mode the name box is read-only, so the view keeps its name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DBASampleTool
{
    /// <summary>
    /// Creates or alters a view: its name, description, column aliases and SELECT statement, which Test runs.
    /// </summary>
    public class CreateViewForm : Form
    {
        internal readonly TextBox nameTextBox = new TextBox(), descriptionTextBox = new TextBox(), aliasesTextBox = new TextBox(), sqlTextBox = new TextBox();
        internal readonly Label testLabel = new Label();
        internal readonly Button testButton = new Button(), okButton = new Button(), cancelButton = new Button();
        /// <summary>
        /// Supplied by the owner; the form itself only gathers text and calls these.
        /// </summary>
        private readonly CreateViewDelegate createView;
        private readonly AlterViewDelefate alterView;
        private readonly TestViewDelegate testView;
        private readonly CloseChildFormDelegate closeForm;
        /// <summary>
        /// Fixed at construction: true edits an existing view, false creates a new one.
        /// </summary>
        private readonly bool alter;

        public CreateViewForm(CreateViewDelegate createView, AlterViewDelefate alterView, TestViewDelegate testView,
            CloseChildFormDelegate closeForm, bool alter)
        {
            this.createView = createView;
            this.alterView = alterView;
            this.testView = testView;
            this.closeForm = closeForm;
            this.alter = alter;
            Name = "CreateViewForm";
            ClientSize = new Size(560, 440);
            MinimumSize = new Size(400, 300);
            StartPosition = FormStartPosition.CenterParent;

            // Rows start at y=10 and step 28 pixels, placing the four captions at 10, 38, 66 and
            // 94.
            int top = 10;
            string[] captions = new string[] { "View name:", "Description:", "Column aliases:", "SELECT statement:" };
            TextBox[] boxes = new TextBox[] { nameTextBox, descriptionTextBox, aliasesTextBox, sqlTextBox };
            for (int i = 0; i < boxes.Length; i++)
            {
                TextBox box = boxes[i];
                Label label = new Label();
                label.Text = captions[i];
                label.SetBounds(10, top + 3, 110, 20);
                // Each box is anchored left, top and right, so it widens with the form.
                box.SetBounds(125, top, 425, 20);
                box.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                Controls.AddRange(new Control[] { label, box });
                top += 28;
            }
            nameTextBox.ReadOnly = alter;
            // After the loop, top is 122. The SQL box moves below its caption to (10, 122) with
            // width 540 and height 395 - 122 = 273, which ends just above the buttons at y=405.
            // Adding the bottom anchor lets it grow in both directions.
            sqlTextBox.SetBounds(10, top, 540, 395 - top);
            sqlTextBox.Anchor |= AnchorStyles.Bottom;
            sqlTextBox.Multiline = sqlTextBox.AcceptsReturn = sqlTextBox.AcceptsTab = true;
            sqlTextBox.ScrollBars = ScrollBars.Both;
            // Multiline with Enter and Tab accepted, so those keys edit the statement instead of
            // pressing the accept button or moving focus.
            sqlTextBox.Font = new Font(FontFamily.GenericMonospace, 9f);

            testLabel.SetBounds(95, 408, 200, 20);
            testLabel.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            Button[] buttons = new Button[] { testButton, okButton, cancelButton };
            string[] texts = new string[] { "Test", "OK", "Cancel" };
            // Test sits at the left, while OK and Cancel at 394 and 475 end 10 pixels from the
            // right edge of the 560-wide client area.
            int[] lefts = new int[] { 10, 394, 475 };
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                int left = lefts[i];
                button.Text = texts[i];
                button.SetBounds(left, 405, 75, 25);
                // Only the button at x=10 anchors left; the others follow the right edge when the
                // form is resized.
                button.Anchor = AnchorStyles.Bottom | (left > 10 ? AnchorStyles.Right : AnchorStyles.Left);
                Controls.Add(button);
            }
            Controls.Add(testLabel);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            testButton.Click += new EventHandler(testButton_Click);
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // Closing by OK, Cancel, Escape or the window's close box all passes through this
            // event.
            FormClosed += new FormClosedEventHandler(CreateViewForm_FormClosed);
        }

        private void testButton_Click(object sender, EventArgs e)
        {
            // testView reports a row count, and a negative value is shown as a failed statement.
            int rows = testView(SqlExpression);
            testLabel.Text = rows < 0 ? "The statement failed" : rows + " row(s) returned";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // On a false result the form stays open, so the user can correct the input.
            if (alter ? alterView(ViewName, Aliases, Description, SqlExpression) : createView(ViewName, Aliases, Description, SqlExpression))
                Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CreateViewForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Passes the form's title to the owner's close callback.
            closeForm(Text);
        }

        /// <summary>
        /// Name, aliases and SQL are returned trimmed, while Description is returned as typed.
        /// </summary>
        public string ViewName
        {
            get { return nameTextBox.Text.Trim(); }
            set { nameTextBox.Text = value; }
        }

        public string SqlExpression
        {
            get { return sqlTextBox.Text.Trim(); }
            set { sqlTextBox.Text = value; }
        }

        public string Description
        {
            get { return descriptionTextBox.Text; }
            set { descriptionTextBox.Text = value; }
        }

        public string Aliases
        {
            get { return aliasesTextBox.Text.Trim(); }
            set { aliasesTextBox.Text = value; }
        }
    }
}
