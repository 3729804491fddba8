/*
 * Bridges a native caller to the managed sign-in dialog and the shared user-agent and host
 * settings, handing back plain integer codes instead of objects. Callers first append a suffix to
 * the process-wide URL Moniker user agent; that cached string then goes to each dialog that
 * displayWidget builds. displayWidget normalises the username, shows the dialog modally over the
 * caller's raw window handle, and turns the DialogResult or any exception into a number. The other
 * public members read PropertyService flags or machine identity and turn them into 1/0 or string
 * values for the same caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices.ActiveDirectory;

namespace BridaFen
{
    public class BridaFenClass : BridaFenInterface
    {
        /// <summary>
        /// Session option ID passed to UrlMkSetSessionOption to replace the user agent for the
        /// whole process.
        /// </summary>
        const int URLMON_OPTION_USERAGENT = 0x10000001;
        private static uint E_OUTOFMEMORY = 0x8007000E;
        /// <summary>
        /// Holds the last user agent this class set through appendToUserAgent; it stays "" until an
        /// append succeeds in building a new string.
        /// </summary>
        private string userAgent = "";
        private const string MFA_FAILURE_MESSAGE = "Multi Factor Authentication Failed";

        [DllImport("Urlmon", CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = true, ThrowOnUnmappableChar = false)]
        static extern uint ObtainUserAgentString(int dwOption, StringBuilder userAgent, ref int length);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        public int ChangeUserAgent(string ua)
        {
            return UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, ua, ua.Length, 0);
        }

        public string GetUserAgent(int lengthHint)
        {
            StringBuilder userAgent = new StringBuilder(lengthHint);
            // lengthHint is passed by ref, so on return it holds the length the call reports, and
            // the retry below sizes the buffer with it.
            uint result = ObtainUserAgentString(0, userAgent, ref lengthHint);
            if (result == 0)
            {
                return userAgent.ToString();
            }

            // Treated as "buffer too small": with a hint of 1024 and a 1500-character agent, the
            // second call gets a 1500-capacity builder; any other error falls through and returns
            // the empty builder.
            if (result == E_OUTOFMEMORY)
            {
                userAgent = new StringBuilder(lengthHint);
                result = ObtainUserAgentString(0, userAgent, ref lengthHint);
            }

            return userAgent.ToString();
        }

        private int appendToUserAgent(string suffix)
        {
            // Returns -1 for a blank suffix, 1 when the current agent already contains it, and
            // otherwise the session-option result, so repeat calls never append twice.
            if (string.IsNullOrWhiteSpace(suffix))
            {
                return -1;
            }

            string currentUserAgent = GetUserAgent(1024);
            currentUserAgent = string.IsNullOrWhiteSpace(currentUserAgent) ? "" : currentUserAgent;

            if (currentUserAgent.Contains(suffix))
            {
                return 1;
            }

            currentUserAgent += suffix;
            // The cached field is updated before the session call, so getUserAgent reports the new
            // string even if that call fails.
            userAgent = currentUserAgent;
            return ChangeUserAgent(currentUserAgent);
        }

        public int displayWidget(long parent, string username, long flow)
        {
            try
            {
                BridaFenForm cf;

                // Flow 2 skips all username parsing below and passes the name to the form as
                // received, together with the flow value.
                if (flow == 2)                            //pwdReset
                {
                    Logger.Log("");                     
                    Logger.Log($"Okta Password Reset Flow initiated for user: {username}");
                    cf = new BridaFenForm(username, parent, userAgent, flow);
                }
                else
                {
                    Logger.Log("");                     
                    Logger.Log($"Okta MFA Flow initiated for user: {username}");

                    //username may be sent in the form of username:username, hence we split to parse out just the username
                    username = username.Split(':').Length == 2 ? username.Split(':')[1].Trim() : username;

                    //return if username is invalid
                    if (username == null || username.Length <= 0)
                    {
                        Logger.Log("Invalid username passed");
                        return 2;                           //Abort
                    }
                    // A UPN such as "user1@corp" is reduced to "user1" before it is sent.
                    username = SplitUserNameIfUpnBasedLogin(username);
                    Logger.Log("AppUsername sent to Okta=" + username);
                    cf = new BridaFenForm(username, parent, userAgent);

                    // The form sets its state token on construction; "SUCCESS" means no dialog is
                    // needed, so 9 is returned without showing anything.
                    if (cf.StateToken.Equals("SUCCESS"))
                    {
                        Logger.Log("User does not have signon-policy enabled");
                        return 9;
                    }
                }
                // The caller's handle arrives as a long and is wrapped so the dialog is modal to
                // that native window.
                var res = cf.ShowDialog(new WindowWrapper(new IntPtr(parent)));

                if (res == DialogResult.OK)
                {
                    return 1;
                }
                else
                {
                    // Each remaining result maps to a fixed code, 2 to 8; an unlisted result
                    // breaks out and ends at -1.
                    switch (res)
                    {
                        case DialogResult.Abort:
                            return 2;

                        case DialogResult.Cancel:
                            return 3;
                        case DialogResult.Ignore:
                            return 4;

                        case DialogResult.No:
                            return 5;

                        case DialogResult.None:
                            return 6;

                        case DialogResult.Retry:
                            return 7;

                        case DialogResult.Yes:
                            return 8;

                        default:
                            break;
                    }
                }
            }
            catch (WebException e)
            {
                Logger.Log("exception thrown is = " + e.ToString());
                // With fail-open set, a WebException that isConnectivityException accepts counts
                // as success (1) and no error box is shown.
                if (PropertyService.isInternetFailOpenOptionSet() && isConnectivityException(e))
                {
                    Logger.Log("Internet connection is Down, but logging user, InternetFailOpenOption=true");
                    return 1;
                }
                displayMessageBox(new WindowWrapper(new IntPtr(parent)));
            }
            catch (WidgetException e)
            {
                Logger.Log("WidgetException thrown errorMessage=" + e.ErrorMessage + "errorCause= " + (e.Cause != null ? e.Cause : ""));
                displayMessageBox(new WindowWrapper(new IntPtr(parent)));
            }
            catch (Exception e)
            {
                Logger.Log("Exception thrown " + e.GetType()?.ToString() + "data = " + e.ToString());
                displayMessageBox(new WindowWrapper(new IntPtr(parent)));
            }
            // Every error path that shows the failure box, and any unmapped dialog result, ends
            // here.
            return -1;
        }

        /// <summary>
        /// Returns true only when no HTTP response came back and the status is one of the seven
        /// transport failures; a server reply such as a 401 carries a Response and so returns
        /// false.
        /// </summary>
        public bool isConnectivityException(WebException ex)
        {
            HashSet<WebExceptionStatus> connectivityExceptionStatuses = new HashSet<WebExceptionStatus>() { WebExceptionStatus.Timeout, WebExceptionStatus.ConnectFailure, WebExceptionStatus.ConnectionClosed,
                WebExceptionStatus.NameResolutionFailure, WebExceptionStatus.ProxyNameResolutionFailure, WebExceptionStatus.SendFailure, WebExceptionStatus.ReceiveFailure };
            if (ex.Response == null && connectivityExceptionStatuses.Contains(ex.Status))
            {
                Logger.Log("Internet is down with status code = " + ex.Status.ToString());
                return true;
            }
            return false;
        }

        public string SplitUserNameIfUpnBasedLogin(string username)
        {
            if (username.Contains("@"))
            {
                string[] tokens = username.Split('@');
                // Only a single '@' splits; "a@b@c" gives three tokens, is logged and returned
                // whole.
                if (tokens.Length == 2)
                {
                    Logger.Log("Splitting upn based login into username=" + tokens[0] + " domain=" + tokens[1]);
                    return tokens[0];
                }
                Logger.Log("username=" + username + " Tokens length=" + tokens.Length);
            }
            return username;
        }

        public void displayMessageBox(WindowWrapper parent)
        {
            OktaMessageBox oktaMessageBox = new OktaMessageBox();
            oktaMessageBox.setLabel2Text(MFA_FAILURE_MESSAGE);
            oktaMessageBox.ShowDialog(parent);
        }

        public int filterCredentialProvider()
        {
            if (PropertyService.isCredentialFilteringEnabled())
            {
                return 1;
            }
            return 0;
        }
        
        /// <summary>
        /// Falls back to "." when DNS cannot report the host name; the log line is written on every
        /// call.
        /// </summary>
        public string getSafeHostName()
        {
            string hostName = ".";    
            Logger.Log("Host not joined to Domain, hostname being returned");
            try
            {
                hostName = Dns.GetHostName();
            }
            catch (SocketException ex)
            {
                Logger.Log("Socket exception thrown resolving the hostname errorMssg=" + ex.ToString());
            }
            return hostName;
        }

        /// <summary>
        /// An unjoined machine throws ActiveDirectoryObjectNotFoundException and gets its host name
        /// instead; any other error leaves ".".
        /// </summary>
        public string getDomainName()
        {
            string namestr = ".";
            try
            {
                namestr = Domain.GetComputerDomain().Name;
            }
            catch(ActiveDirectoryObjectNotFoundException)
            {
                namestr = getSafeHostName();
            }
            catch (Exception e)
            {
                Logger.Log("Exception thrown " + e.GetType()?.ToString() + "data = " + e.ToString());
            }
            Logger.Log("Domain Name= " + namestr);
            return namestr;
        }
        
        public int isRdpOnly()
        {
            return PropertyService.isRdpOnly() ? 1 : 0;
        }

        public int displayPasswordResetLink()
        {
            return PropertyService.displayPasswordResetLink() ? 1: 0;
        }

        public int appendUserAgentString(string uaSubstring)
        {
            return appendToUserAgent(uaSubstring);
        }

        public string getUserAgent()
        {
            return userAgent;
        }
    }

    /// <summary>
    /// Adapts a raw native window handle to IWin32Window so WinForms dialogs can be owned by a
    /// window this process did not create.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
    }

    /// <summary>
    /// Carries a message and a cause string of its own, which displayWidget logs separately.
    /// </summary>
    public class WidgetException : SystemException
    {
        private string errorMessage;
        private string cause;

        public WidgetException(string errorMessage, string cause)
        {
            this.errorMessage = errorMessage;
            this.Cause = cause;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public string Cause
        {
            get { return cause; }
            set { cause = value; }
        }
    }
}
