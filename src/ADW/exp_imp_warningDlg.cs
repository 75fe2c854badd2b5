/*
 * Shows a modal warning with scrollable, read-only text and two buttons, and reports whether the
 * user chose to continue. Each button's DialogResult closes the dialog, and Enter and Escape map
 * to the continue and stop buttons. ShowDlg turns OK into true and any other result, including
 * closing the window, into false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ADW
{
    /// <summary>
    /// エクスポート／インポートの警告ダイアログ。続行でtrue、中止(閉じる)でfalseを返す。
    /// </summary>
    class exp_imp_warningDlg : Form
    {
        private TextBox warningTextBox;
        private Button continueButton;
        private Button stopButton;

        public exp_imp_warningDlg()
        {
            warningTextBox = new TextBox();
            continueButton = new Button();
            stopButton = new Button();
            SuspendLayout();
            warningTextBox.Multiline = true;
            warningTextBox.ReadOnly = true;
            warningTextBox.ScrollBars = ScrollBars.Both;
            warningTextBox.Location = new Point(12, 12);
            warningTextBox.Size = new Size(456, 220);
            // The text area is anchored on all sides so it grows with the form, while the buttons,
            // anchored bottom-right, stay in that corner.
            warningTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            continueButton.Text = "続行";
            continueButton.DialogResult = DialogResult.OK;
            continueButton.Location = new Point(292, 242);
            continueButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            stopButton.Text = "中止";
            stopButton.DialogResult = DialogResult.Cancel;
            stopButton.Location = new Point(380, 242);
            stopButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ClientSize = new Size(480, 277);
            Controls.Add(warningTextBox);
            Controls.Add(continueButton);
            Controls.Add(stopButton);
            AcceptButton = continueButton;
            CancelButton = stopButton;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
        }

        /// <summary>
        /// Title and text are set on each call, so the same instance can be shown again; ShowDialog
        /// blocks until a button or the close box ends it.
        /// </summary>
        public bool ShowDlg(string title, string text)
        {
            Text = title;
            warningTextBox.Text = text;
            return ShowDialog() == DialogResult.OK;
        }
    }
}
