// Stand-in for ZipStorer, the third-party single-file zip class the program was built with, which no
// package registry here serves. Only the members the program calls, handing on to the framework's
// ZipArchive. Entry names use '/' and have no leading separator.
using System.Collections.Generic;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        public enum Compression : ushort
        {
            Store = 0,
            Deflate = 8
        }

        public class ZipFileEntry
        {
            public string FilenameInZip;
            internal ZipArchiveEntry Entry;
        }

        private ZipArchive m_archive;

        private ZipStorer(ZipArchive p_archive)
        {
            m_archive = p_archive;
        }

        /// <summary>
        /// The comment argument is ignored in this stub, whereas ZipStorer writes it into the
        /// archive as its comment.
        /// </summary>
        public static ZipStorer Create(string p_filename, string p_comment)
        {
            return new ZipStorer(new ZipArchive(new FileStream(p_filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create));
        }

        public static ZipStorer Open(string p_filename, FileAccess p_access)
        {
            // The archive is always opened read-only here whatever p_access says, so AddFile after
            // Open fails, unlike ZipStorer, which can append to an archive opened with write
            // access.
            return new ZipStorer(new ZipArchive(new FileStream(p_filename, FileMode.Open, p_access), ZipArchiveMode.Read));
        }

        public void AddFile(Compression p_method, string p_pathname, string p_filenameInZip, string p_comment)
        {
            string name = p_filenameInZip.Replace('\\', '/').TrimStart('/');
            ZipArchiveEntry entry = m_archive.CreateEntry(name, p_method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            using (Stream source = new FileStream(p_pathname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (Stream target = entry.Open())
            {
                source.CopyTo(target);
            }
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> result = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in m_archive.Entries)
            {
                result.Add(new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry });
            }
            return result;
        }

        public bool ExtractFile(ZipFileEntry p_entry, string p_filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(p_filename));
            using (Stream source = p_entry.Entry.Open())
            using (Stream target = new FileStream(p_filename, FileMode.Create, FileAccess.Write))
            {
                source.CopyTo(target);
            }
            // Keeps the Unix mode stored with the entry, so an extracted program can be started.
            int mode = (p_entry.Entry.ExternalAttributes >> 16) & 0x1FF;
            if (mode != 0 && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                chmod(p_filename, mode);
            }
            return true;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int chmod(string p_path, int p_mode);

        public void Close()
        {
            m_archive.Dispose();
        }
    }
}
