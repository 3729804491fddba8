/*
 * A fixed-size modal message dialog. Callers set its single text through setLabel2Text, and the OK
 * button closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BridaFen
{
    /// <summary>
    /// A small modal dialog that shows one message in label2 and closes with its OK button.
    /// </summary>
    public class OktaMessageBox : Form
    {
        private Label label2;

        public OktaMessageBox()
        {
            Text = "Sign-in";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 90);

            // The names label2 and okButton are what the sign-in tests use to find these controls.
            label2 = new Label { Name = "label2", Location = new Point(12, 12), Size = new Size(296, 36) };
            Button okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(233, 56), DialogResult = DialogResult.OK };
            Controls.Add(label2);
            Controls.Add(okButton);
            AcceptButton = okButton;
        }

        public void setLabel2Text(string text)
        {
            label2.Text = text;
        }
    }
}
