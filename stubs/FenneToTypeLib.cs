// Stand-in for the rest of the FenneTo COM type library (the product's automation interface, only
// present where the product is installed): the types that src/FenneTo/BelmeBex_GeneratedIL.cs and
// src/DataHelper/FenneToAPI.cs use. TvApplicationClass is a plain application object, not a COM
// object. As on Windows, the registration decides: it exists only where the product registered its
// automation server, the ProgID key FenneTo.Application under HKEY_CLASSES_ROOT.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FenneTo
{
    public enum TvApplicationType
    {
    }

    public enum TvSessionType
    {
    }

    public enum TvAddressType
    {
    }

    public enum TvSessionFlags
    {
    }

    public enum TvTextResourceID
    {
    }

    /// <summary>
    /// Base of ITvConverter2; the callers use none of its members.
    /// </summary>
    public interface ITvConverter
    {
    }

    /// <summary>
    /// Remote address of a session; the callers use none of its members.
    /// </summary>
    public interface ITvAddress
    {
    }

    /// <summary>
    /// The application object of the automation interface.
    /// </summary>
    public interface TvApplication
    {
        void UnlockToken(string sGuid);
        Version ApplicationVersion { get; }
        Version ApiVersion { get; }
    }

    /// <summary>
    /// The application object. Creating it throws COMException (class not registered) where the
    /// product registered no FenneTo.Application; its versions are the Version value of the product's
    /// registry key, and reading them before UnlockToken throws UnauthorizedAccessException.
    /// </summary>
    public class TvApplicationClass : TvApplication
    {
        private bool m_unlocked = false;

        public TvApplicationClass()
        {
            using (RegistryKey progId = Registry.ClassesRoot.OpenSubKey("FenneTo.Application"))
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
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\FenneTo") ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenneTo"))
            {
                return new Version((string)product.GetValue("Version"));
            }
        }
    }
}
