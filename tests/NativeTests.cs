using System;
using System.IO;
using Xunit;

namespace BridaFen.Tests
{
    /// <summary>
    /// The type library registration, through the oleaut32 stand-in.
    /// </summary>
    public class NativeTests
    {
        [Fact]
        public void RegisterTypeLibrary_RegistersTheLibraryBesideTheAssemblyUntilSkipped()
        {
            string typeLibrary = Path.ChangeExtension(typeof(BridaFenClass).Assembly.Location, ".tlb");
            string registry = Path.Combine(Path.GetDirectoryName(typeLibrary), "registry.txt");
            File.Delete(typeLibrary);
            File.Delete(registry);
            // Windows throws the failing HRESULT as COMException; Mono returns it, and the null
            // check throws InvalidComObjectException.
            Assert.ThrowsAny<SystemException>(() => RegistrationHelper.RegisterTypeLibrary());

            File.WriteAllText(typeLibrary, "");
            RegistrationHelper.RegisterTypeLibrary();
            Assert.Equal(new[] { typeLibrary }, File.ReadAllLines(registry));

            // The flag lasts for the process, so this comes last.
            RegistrationHelper.skipRegistration();
            File.Delete(registry);
            RegistrationHelper.RegisterTypeLibrary();
            Assert.False(File.Exists(registry));
        }
    }
}
