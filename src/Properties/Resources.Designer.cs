namespace SupportCollector.Properties
{
    /// <summary>
    /// Strongly typed access to the resources in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("SupportCollector.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string TEMPPATH
        {
            get { return ResourceManager.GetString("TEMPPATH"); }
        }

        internal static string TEMPPATH_DATA
        {
            get { return ResourceManager.GetString("TEMPPATH_DATA"); }
        }

        internal static string LOGFILENAME
        {
            get { return ResourceManager.GetString("LOGFILENAME"); }
        }

        internal static string HTMLFILENAME
        {
            get { return ResourceManager.GetString("HTMLFILENAME"); }
        }

        internal static string ZIPFILENAME
        {
            get { return ResourceManager.GetString("ZIPFILENAME"); }
        }

        internal static string REGISTRY_SOFTWARE_UNINSTALL
        {
            get { return ResourceManager.GetString("REGISTRY_SOFTWARE_UNINSTALL"); }
        }

        internal static string REGISTRY_SOFTWARE_UNINSTALL_X64
        {
            get { return ResourceManager.GetString("REGISTRY_SOFTWARE_UNINSTALL_X64"); }
        }

        internal static global::System.Drawing.Bitmap SupCol
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("SupCol"); }
        }

        internal static global::System.Drawing.Bitmap SupCol_HTML
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("SupCol_HTML"); }
        }
    }
}
