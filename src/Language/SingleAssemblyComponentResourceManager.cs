using System.ComponentModel;
using System.Reflection;

namespace SupportCollector.Language
{
    /// <summary>
    /// Reads the resources named by the base name from the one given assembly.
    /// GetString returns null for a key the resources lack.
    /// </summary>
    public class SingleAssemblyComponentResourceManager : ComponentResourceManager
    {
        public SingleAssemblyComponentResourceManager(string p_baseName, Assembly p_assembly)
        {
            BaseNameField = p_baseName;
            MainAssembly = p_assembly;
        }
    }
}
