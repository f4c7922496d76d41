using System;
using System.IO;

namespace SupportCollector.Tests
{
    /// <summary>
    /// Sets up the process as stubs/start does: stubs/bin first on PATH and the Windows folder
    /// variables pointed at fresh folders under the temp folder.
    /// </summary>
    static class HostEnvironment
    {
        public static readonly string RepoRoot = FindRepoRoot();

        /// <summary>
        /// Returns the host root; TEMP, TMP, WINDIR, windir, ProgramFiles and ProgramFiles(x86)
        /// are its subfolders Temp, Windows, Program Files and Program Files (x86), created empty.
        /// </summary>
        public static string Prepare()
        {
            string root = Path.Combine(Path.GetTempPath(), "SupportCollectorTestHost");
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
            Set("TEMP", Path.Combine(root, "Temp"));
            Set("TMP", Path.Combine(root, "Temp"));
            Set("WINDIR", Path.Combine(root, "Windows"));
            Set("windir", Path.Combine(root, "Windows"));
            Set("ProgramFiles", Path.Combine(root, "Program Files"));
            Set("ProgramFiles(x86)", Path.Combine(root, "Program Files (x86)"));
            string bin = Path.Combine(RepoRoot, "stubs", "bin");
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin))
            {
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            return root;
        }

        private static void Set(string p_name, string p_folder)
        {
            Directory.CreateDirectory(p_folder);
            Environment.SetEnvironmentVariable(p_name, p_folder);
        }

        private static string FindRepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
