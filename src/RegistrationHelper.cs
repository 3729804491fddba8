/*
 * Registers the COM type library that sits next to this assembly, unless registration was switched
 * off first. skipRegistration sets a static flag for the life of the process with no way to clear
 * it, so it must run before RegisterTypeLibrary to have any effect. The library is found by
 * swapping the assembly's extension for ".tlb" in the same folder.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BridaFen
{
    public class RegistrationHelper
    {
        private static bool skipExecution;

        //oleaut32.dll
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern void LoadTypeLib(string fileName, out ITypeLib typeLib);

        /// <summary>
        /// PreserveSig = false makes a failing HRESULT from either import surface as a .NET
        /// exception instead of a return value.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern void RegisterTypeLib(ITypeLib typeLib, string path, string helpFilePath);

        #region Public Methods

        public static void skipRegistration()
        {
            skipExecution = true;
        }

        public static void RegisterTypeLibrary()
        {
            if (skipExecution)
            {
                return;
            }

            string path = Assembly.GetExecutingAssembly().Location;
            // For an assembly at C:\app\BridaFen.dll this yields C:\app\BridaFen.tlb.
            string tlbPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".tlb");

            ITypeLib typeLib = null;
            LoadTypeLib(tlbPath, out typeLib);

            if (typeLib == null)
            {
                throw new InvalidComObjectException("Failed to load type library from path " + tlbPath);
            }

            RegisterTypeLib(typeLib, tlbPath, null);
        }
        #endregion
    }
}
