// Stand-in for the Blizz COM type library (the product's automation interface, only present where
// the product is installed): the application object that src/DataHelper/BlizzAPI.cs creates.
// BlizzApplicationClass is a plain application object, not a COM object. As on Windows, the
// registration decides: it exists only where the product registered its automation server, the
// ProgID key Blizz.Application under HKEY_CLASSES_ROOT.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Blizz
{
    /// <summary>
    /// The application object of the automation interface.
    /// </summary>
    public interface BlizzApplication
    {
        void UnlockToken(string sGuid);
        Version ApplicationVersion { get; }
        Version ApiVersion { get; }
    }

    /// <summary>
    /// The application object. Creating it throws COMException (class not registered) where the
    /// product registered no Blizz.Application; its versions are the Version value of the product's
    /// registry key, and reading them before UnlockToken throws UnauthorizedAccessException.
    /// </summary>
    public class BlizzApplicationClass : BlizzApplication
    {
        private bool m_unlocked = false;

        public BlizzApplicationClass()
        {
            using (RegistryKey progId = Registry.ClassesRoot.OpenSubKey("Blizz.Application"))
            {
                if (progId == null)
                {
                    throw new COMException("Class not registered", unchecked((int)0x80040154));
                }
            }
        }

        public void UnlockToken(string sGuid)
        {
            m_unlocked = true;
        }

        public Version ApplicationVersion
        {
            get { return GetVersion(); }
        }

        public Version ApiVersion
        {
            get { return GetVersion(); }
        }

        private Version GetVersion()
        {
            if (!m_unlocked)
            {
                throw new UnauthorizedAccessException("The application object is locked; call UnlockToken first.");
            }
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Blizz") ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Blizz"))
            {
                return new Version((string)product.GetValue("Version"));
            }
        }
    }
}
