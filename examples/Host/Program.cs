using System;
using BridaFen;

namespace Host
{
    /// <summary>
    /// Does the native sign-in component's part: creates BridaFenClass through BridaFenInterface
    /// and prints what its calls return. Usage: Host USERNAME [FLOW] [USER_AGENT_SUFFIX]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            BridaFenInterface bridaFen = new BridaFenClass();
            Console.WriteLine("filterCredentialProvider: " + bridaFen.filterCredentialProvider());
            Console.WriteLine("isRdpOnly: " + bridaFen.isRdpOnly());
            Console.WriteLine("displayPasswordResetLink: " + bridaFen.displayPasswordResetLink());
            Console.WriteLine("getDomainName: " + bridaFen.getDomainName());
            if (args.Length > 2)
            {
                Console.WriteLine("appendUserAgentString: " + bridaFen.appendUserAgentString(args[2]));
                Console.WriteLine("getUserAgent: " + bridaFen.getUserAgent());
            }
            Console.WriteLine("displayWidget: " + bridaFen.displayWidget(0, args[0], args.Length > 1 ? long.Parse(args[1]) : 1));
        }
    }
}
