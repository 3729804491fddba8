using System.IO;
using System.Linq;
using System.Threading;
using BridaFen;
using Xunit;

namespace BridaFen.Tests
{
    /// <summary>
    /// The second sign-in step and the password reset, through BridaFenClass as the loading
    /// component calls it, against the identity server stand-in.
    /// </summary>
    public class SignInTests : IClassFixture<IdentityServerFixture>
    {
        private readonly IdentityServerFixture server;
        private readonly BridaFenInterface bridaFen = new BridaFenClass();

        public SignInTests(IdentityServerFixture server)
        {
            this.server = server;
            server.ForgetRequests();
            Settings.Write(("ServerUrl", server.Url));
        }

        [Fact]
        public void SecondStep_UserWithoutPolicy_Returns9WithoutDialog()
        {
            // Drive is not used, so the test expects no dialog to open; one would block the call.
            Assert.Equal(9, bridaFen.displayWidget(0, "CORP:bob@corp", 1));
        }

        [Fact]
        public void SecondStep_RightCode_Returns1()
        {
            int result = Dialogs.Drive(() => bridaFen.displayWidget(0, "alice", 1), form =>
            {
                Dialogs.Find(form, "passCodeTextBox").Text = "123456";
                Dialogs.Click(form, "submitButton");
            });

            Assert.Equal(1, result);
        }

        [Fact]
        public void SecondStep_EmptyAndWrongCodes_AreRefusedInTheDialog()
        {
            int result = Dialogs.Drive(() => bridaFen.displayWidget(0, "alice", 1),
                form => Dialogs.Click(form, "submitButton"),
                form =>
                {
                    Assert.Equal("Enter the verification code", Dialogs.Find(form, "messageLabel").Text);
                    Assert.Empty(server.RequestsTo("/verify"));
                    Dialogs.Find(form, "passCodeTextBox").Text = "999999";
                    Dialogs.Click(form, "submitButton");
                },
                form =>
                {
                    Assert.Equal("The code was not accepted", Dialogs.Find(form, "messageLabel").Text);
                    Dialogs.Click(form, "cancelButton");
                });

            Assert.Equal(3, result);
        }

        [Fact]
        public void SecondStep_EmptyUsername_Returns2()
        {
            Assert.Equal(2, bridaFen.displayWidget(0, "CORP: ", 1));
        }

        [Fact]
        public void PasswordReset_RightCode_Returns1AndChangesThePassword()
        {
            int result = Dialogs.Drive(() => bridaFen.displayWidget(0, "alice", 2), form =>
            {
                Dialogs.Find(form, "passCodeTextBox").Text = "123456";
                Dialogs.Find(form, "newPasswordTextBox").Text = "Changed-Passw0rd";
                Dialogs.Click(form, "submitButton");
            });

            Assert.Equal(1, result);
            Assert.Contains("alice true 123456 Changed-Passw0rd", File.ReadAllLines(server.UsersFile));
        }

        [Fact]
        public void AppendUserAgentString_AppendsOnceAndTheRequestsCarryIt()
        {
            // A blank suffix gives -1, the first append gives 0, and repeating the same suffix
            // gives 1.
            Assert.Equal(-1, bridaFen.appendUserAgentString(" "));
            Assert.Equal(0, bridaFen.appendUserAgentString(" SignInTests/1.0"));
            Assert.EndsWith(" SignInTests/1.0", bridaFen.getUserAgent());
            Assert.Equal(1, bridaFen.appendUserAgentString(" SignInTests/1.0"));

            Assert.Equal(9, bridaFen.displayWidget(0, "bob", 1));
            Assert.True(SpinWait.SpinUntil(() => server.RequestsTo("/authn").Any(line => line.Contains(" SignInTests/1.0 ")), 5000));
        }

        [Fact]
        public void ServerFailure_FailsOpenOnlyWhenTheOptionIsSetAndNoServerAnswered()
        {
            // Nothing listens on the unused port, so the request gets no response at all and
            // fail-open applies.
            Settings.Write(("ServerUrl", Settings.UnusedUrl()), ("InternetFailOpenOption", "true"));
            Assert.Equal(1, bridaFen.displayWidget(0, "alice", 1));

            Settings.Write(("ServerUrl", Settings.UnusedUrl()), ("InternetFailOpenOption", "false"));
            Assert.Equal(-1, Dialogs.Drive(() => bridaFen.displayWidget(0, "alice", 1), closeErrorDialog));

            // An unknown user is answered 404: the server was reached, so the option does not apply.
            Settings.Write(("ServerUrl", server.Url), ("InternetFailOpenOption", "true"));
            Assert.Equal(-1, Dialogs.Drive(() => bridaFen.displayWidget(0, "nobody", 1), closeErrorDialog));
        }

        private static void closeErrorDialog(System.Windows.Forms.Form form)
        {
            Assert.Equal("Multi Factor Authentication Failed", Dialogs.Find(Assert.IsType<OktaMessageBox>(form), "label2").Text);
            Dialogs.Click(form, "okButton");
        }
    }
}
