/*
 * Copies matching files for one program into an output tree and records each copy. CollectFiles
 * walks the configured directories first and then the single files. Both paths end in CopyFile,
 * which creates the target folder, overwrites a file of the same name and adds the path of the
 * copy to the CollectedData that GetCollectedData returns.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SupportCollector.DataHelper
{
    using SupportCollector.DataHelper.TypeHelper;

    /// <summary>
    /// Copies the files of one program into its output folder: from each directory the files whose
    /// name ends with one of the extensions, and each listed file. What does not exist is skipped.
    /// </summary>
    class FileCollectorHelper
    {
        DataToCollect m_data;
        CollectedData m_collectedData;

        public FileCollectorHelper(DataToCollect data)
        {
            m_data = data;
            m_collectedData = new CollectedData
            {
                files = new List<CollectableFile>(),
                registry = new List<IReg>(),
                registryFile = "",
                program = data.program
            };
        }

        public void CollectFiles()
        {
            foreach (CollectableDirectory directory in m_data.directories)
            {
                CollectDirectory(directory.path, Path.Combine(m_data.outputDirectory, directory.outputDirectory), directory.collectSubdirectories);
            }
            foreach (CollectableFile file in m_data.files)
            {
                if (File.Exists(file.path))
                {
                    CopyFile(file.path, Path.Combine(m_data.outputDirectory, file.outputDirectory));
                }
            }
        }

        /// <summary>
        /// Subfolders keep their names below outputDirectory.
        /// </summary>
        private void CollectDirectory(string path, string outputDirectory, bool collectSubdirectories)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string filePath in Directory.GetFiles(path))
            {
                foreach (string extension in m_data.extensions)
                {
                    // Suffix test that ignores case: ".log" matches "App.LOG", and an extension
                    // without a dot, such as "log", also matches "catalog".
                    if (filePath.ToUpperInvariant().EndsWith(extension.ToUpperInvariant()))
                    {
                        CopyFile(filePath, outputDirectory);
                        // Stops at the first matching extension, so a file that matches two of
                        // them, for example ".log" and "log", is copied and listed only once.
                        break;
                    }
                }
            }
            if (collectSubdirectories)
            {
                foreach (string subDirectory in Directory.GetDirectories(path))
                {
                    // Each subfolder name is appended to the output path, so Data\Sub\x.log is
                    // copied below the output folder as Sub\x.log.
                    CollectDirectory(subDirectory, Path.Combine(outputDirectory, Path.GetFileName(subDirectory)), true);
                }
            }
        }

        private void CopyFile(string filePath, string outputDirectory)
        {
            try
            {
                Directory.CreateDirectory(outputDirectory);
                string copyPath = Path.Combine(outputDirectory, Path.GetFileName(filePath));
                // With overwrite on, two sources that have the same file name and the same output
                // folder leave only the later copy on disk, yet both are listed under the same
                // path.
                File.Copy(filePath, copyPath, true);
                m_collectedData.files.Add(new CollectableFile() { path = copyPath, outputDirectory = outputDirectory });
                Logger.WriteInfo(String.Format("{0}: Collected file from {1}", this.ToString(), filePath));
            }
            catch (Exception e)
            {
                // A failure is logged and the file is skipped, so one locked or vanished file does
                // not stop the rest.
                Logger.WriteError(String.Format("{0}: Error in collecting file {1} ({2})", this.ToString(), filePath, e.ToString()));
            }
        }

        public CollectedData GetCollectedData()
        {
            // Returns the live object, so files copied by a later CollectFiles call still show up
            // in it.
            return m_collectedData;
        }
    }
}
