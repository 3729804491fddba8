/*
 * Defines one shared constant, the default connection lease timeout value.
 */
namespace BridaFen
{
    public class Common
    {
        public const int DefaultConnectionLeaseTimeout = 300000;
    }
}
