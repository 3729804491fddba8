/*
 * Builds the modal dialog for the second sign-in step or, with flow 2, for the password reset, and
 * talks to the identity server through post. post serializes an anonymous object to JSON, sends it
 * to the configured server address plus a path, and reads the JSON answer as a dictionary. The
 * three-argument constructor first lays out the dialog through the four-argument one, then asks
 * /authn for a state token. The submit handler later sends that token with the code to /verify,
 * or, when the new-password box exists, sends username, code and new password to /reset; a SUCCESS
 * status closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace BridaFen
{
    /// <summary>
    /// The dialog of the second sign-in step, or with flow 2 of the password reset. It posts JSON
    /// to the identity server at PropertyService.getServerUrl().
    /// </summary>
    public class BridaFenForm : Form
    {
        private readonly IWebRequestFactory webRequestFactory = new WebRequestFactoryImpl();
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly string username;
        private readonly string userAgent;
        private readonly TextBox passCodeTextBox;
        /// <summary>
        /// Null unless flow is 2; the click handler uses this null to choose between /verify and
        /// /reset, and to pick the message for empty fields.
        /// </summary>
        private readonly TextBox newPasswordTextBox;
        private readonly Label messageLabel;
        /// <summary>
        /// Top edge for the next control that place adds. The buttons go on the row it finally
        /// reaches, and the client height is that row plus 35.
        /// </summary>
        private int nextTop = 12;

        /// <summary>
        /// The token of the started sign-in. "SUCCESS" means the user needs no second factor.
        /// </summary>
        public string StateToken { get; private set; }

        /// <summary>
        /// The second sign-in step. Asks the server for a state token first: a WebException is
        /// left to the caller, and an answer without a token throws WidgetException.
        /// </summary>
        public BridaFenForm(string username, long parent, string userAgent)
            : this(username, parent, userAgent, 1)
        {
            // The chained constructor has already run, so userAgent is set and the controls exist
            // before this first request; if it throws, the caller never gets the form.
            object stateToken;
            post("/authn", new { username }).TryGetValue("stateToken", out stateToken);
            // A missing key leaves stateToken null, and "as string" also gives null for a value
            // that is not a string, so both cases end in the exception below, as an empty token
            // does.
            StateToken = stateToken as string;
            if (string.IsNullOrEmpty(StateToken))
            {
                throw new WidgetException("No state token in the authn answer", "username=" + username);
            }
        }

        /// <summary>
        /// Builds only the layout. Used alone, as for flow 2, it sends no request and leaves
        /// StateToken null, which the reset path never reads.
        /// </summary>
        public BridaFenForm(string username, long parent, string userAgent, long flow)
        {
            this.username = username;
            this.userAgent = userAgent;
            Text = flow == 2 ? "Reset password" : "Verification";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            place(new Label { Text = "Verification code for " + username });
            passCodeTextBox = place(new TextBox { Name = "passCodeTextBox" });
            if (flow == 2)
            {
                place(new Label { Text = "New password" });
                newPasswordTextBox = place(new TextBox { Name = "newPasswordTextBox", UseSystemPasswordChar = true });
            }
            messageLabel = place(new Label { Name = "messageLabel", ForeColor = Color.Firebrick });

            Button submitButton = new Button { Name = "submitButton", Text = flow == 2 ? "Reset" : "Verify", Location = new Point(152, nextTop) };
            Button cancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new Point(233, nextTop), DialogResult = DialogResult.Cancel };
            submitButton.Click += submitButton_Click;
            Controls.Add(submitButton);
            Controls.Add(cancelButton);
            AcceptButton = submitButton;
            CancelButton = cancelButton;
            ClientSize = new Size(320, nextTop + 35);
        }

        /// <summary>
        /// Puts the control at x 12, width 296, at nextTop with its own height, then moves nextTop
        /// below it with a 4-pixel gap: a control 20 high placed at 12 moves nextTop to 36.
        /// Controls therefore stack in the order they are placed.
        /// </summary>
        private T place<T>(T control) where T : Control
        {
            control.SetBounds(12, nextTop, 296, control.Height);
            nextTop += control.Height + 4;
            Controls.Add(control);
            return control;
        }

        private Dictionary<string, object> post(string path, object body)
        {
            IWebRequest request = webRequestFactory.Create(PropertyService.getServerUrl() + path);
            request.ContentType = "application/json";
            request.Method = "POST";
            request.setUserAgent(userAgent);
            // Body is set last because, per the IWebRequest contract, setting it sends the
            // request, so the headers must already be in place.
            request.Body = serializer.Serialize(body);
            // A WebException from GetResponse is not caught here: the click handler catches it,
            // while the constructor lets it reach its caller.
            return serializer.Deserialize<Dictionary<string, object>>(request.GetResponse().Body);
        }

        /// <summary>
        /// Closes the dialog with OK when the server answers status "SUCCESS". Empty fields, a
        /// rejection and an unreachable server leave it open with a message.
        /// </summary>
        private void submitButton_Click(object sender, EventArgs e)
        {
            // In the verify flow newPasswordTextBox is null, so "?." gives null and null == 0 is
            // false, and only the code is checked; in flow 2 both boxes must be filled.
            if (passCodeTextBox.Text.Length == 0 || newPasswordTextBox?.Text.Length == 0)
            {
                messageLabel.Text = newPasswordTextBox != null ? "Enter the code and the new password" : "Enter the verification code";
                return;
            }

            try
            {
                Dictionary<string, object> answer = newPasswordTextBox != null
                    ? post("/reset", new { username, passCode = passCodeTextBox.Text, newPassword = newPasswordTextBox.Text })
                    : post("/verify", new { stateToken = StateToken, passCode = passCodeTextBox.Text });
                object status;
                // Equals on the literal is false for a missing, null or non-string status, so any
                // other answer counts as a rejection.
                if (answer.TryGetValue("status", out status) && "SUCCESS".Equals(status))
                {
                    DialogResult = DialogResult.OK;
                    return;
                }
                messageLabel.Text = "The code was not accepted";
            }
            catch (WebException ex)
            {
                Logger.Log("Verification request failed status=" + ex.Status);
                // A WebException that carries a response means the server answered with an error
                // status, such as a refused code; without one, no answer came at all.
                messageLabel.Text = ex.Response != null ? "The code was not accepted" : "The server could not be reached";
            }
        }
    }
}
