using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SupportCollector.Language
{
    /// <summary>
    /// Reads the resources named by the base name from the one given assembly, whatever the UI
    /// culture. GetString returns null for a key the resources lack.
    /// </summary>
    public class SingleAssemblyComponentResourceManager : ComponentResourceManager
    {
        private ResourceSet m_resourceSet;

        public SingleAssemblyComponentResourceManager(string p_baseName, Assembly p_assembly)
        {
            BaseNameField = p_baseName;
            MainAssembly = p_assembly;
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo p_culture, bool p_createIfNotExists, bool p_tryParents)
        {
            if (m_resourceSet == null)
            {
                m_resourceSet = new ResourceSet(MainAssembly.GetManifestResourceStream(BaseNameField + ".resources"));
            }
            return m_resourceSet;
        }
    }
}
