using System.Collections.Generic;

namespace SupportCollector.DataHelper.TypeHelper
{
    /// <summary>
    /// A single file to copy, and the folder below the program's output folder it goes to.
    /// </summary>
    public class CollectableFile
    {
        public string path { get; set; }
        public string outputDirectory { get; set; }
    }

    /// <summary>
    /// A folder whose matching files are copied to the folder below the program's output folder,
    /// with its subfolders when collectSubdirectories is set.
    /// </summary>
    public class CollectableDirectory
    {
        public string path { get; set; }
        public string outputDirectory { get; set; }
        public bool collectSubdirectories { get; set; }
    }

    /// <summary>
    /// What the file and registry helpers collect for one program.
    /// </summary>
    public class DataToCollect
    {
        public string program { get; set; }
        public List<CollectableDirectory> directories { get; set; }
        public List<CollectableFile> files { get; set; }
        public List<string> extensions { get; set; }
        public string outputDirectory { get; set; }
        public List<IReg> registry { get; set; }
    }

    /// <summary>
    /// What the file and registry helpers collected for one program.
    /// </summary>
    public class CollectedData
    {
        public string program { get; set; }
        public List<CollectableFile> files { get; set; }
        public List<IReg> registry { get; set; }
        public string registryFile { get; set; }
    }
}
