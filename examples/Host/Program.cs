using System;
using BridaFen;

namespace Host
{
    /// <summary>
    /// Does the native sign-in component's part: creates BridaFenClass through BridaFenInterface
    /// and prints what its calls return. Usage: Host USERNAME [FLOW]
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
            Console.WriteLine("displayWidget: " + bridaFen.displayWidget(0, args[0], args.Length > 1 ? long.Parse(args[1]) : 1));
        }
    }
}
