using System;

namespace SupportCollector.DataHelper
{
    /// <summary>
    /// Small system lookups shared by the collectors: OS bitness, Windows version and the text
    /// shown for a license type.
    /// </summary>
    static class Helper
    {
        /// <summary>
        /// Windows versions, ordered oldest to newest so that they can be compared with &lt; and &gt;.
        /// </summary>
        public enum WinVersion
        {
            Win95,
            Win98,
            WinME,
            WinNT4,
            Win2k,
            WinXP,
            /// <summary>
            /// 5.2, which is also XP x64.
            /// </summary>
            Win2k3,
            /// <summary>
            /// 6.0, which is also Vista; the version number does not tell them apart.
            /// </summary>
            Win2k8,
            /// <summary>
            /// 6.1, which is also Server 2008 R2.
            /// </summary>
            Win7,
            Win8,
            Win81,
            Win10,
            /// <summary>
            /// A version not listed above (a later Windows, or not Windows at all); it counts as
            /// the newest.
            /// </summary>
            Unknown
        }

        /// <summary>
        /// Determines whether the operating system is 64-bit.
        /// </summary>
        /// <returns><c>true</c> on a 64-bit OS, also when this process runs as 32-bit</returns>
        public static bool is64BitOS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Gets the Windows version from Environment.OSVersion.
        /// </summary>
        /// <returns>The Windows version, or Unknown if the platform and number match none</returns>
        public static WinVersion GetWinVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            int major = os.Version.Major;
            int minor = os.Version.Minor;

            if (os.Platform == PlatformID.Win32Windows)
            {
                if (major == 4 && minor == 0)
                {
                    return WinVersion.Win95;
                }
                if (major == 4 && minor == 10)
                {
                    return WinVersion.Win98;
                }
                if (major == 4 && minor == 90)
                {
                    return WinVersion.WinME;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                if (major == 4)
                {
                    return WinVersion.WinNT4;
                }
                if (major == 5 && minor == 0)
                {
                    return WinVersion.Win2k;
                }
                if (major == 5 && minor == 1)
                {
                    return WinVersion.WinXP;
                }
                if (major == 5 && minor == 2)
                {
                    return WinVersion.Win2k3;
                }
                if (major == 6 && minor == 0)
                {
                    return WinVersion.Win2k8;
                }
                if (major == 6 && minor == 1)
                {
                    return WinVersion.Win7;
                }
                if (major == 6 && minor == 2)
                {
                    return WinVersion.Win8;
                }
                if (major == 6 && minor == 3)
                {
                    return WinVersion.Win81;
                }
                if (major == 10)
                {
                    return WinVersion.Win10;
                }
            }
            return WinVersion.Unknown;
        }

        /// <summary>
        /// Gets the text shown for the LicenseType registry value.
        /// No table of license numbers is known to this project, so the number is shown in a plain
        /// label.
        /// </summary>
        /// <param name="p_licenseType">The LicenseType DWORD.</param>
        /// <returns>The label with the number</returns>
        public static string GetLicenseType(int p_licenseType)
        {
            return String.Format("License type {0}", p_licenseType);
        }
    }
}
