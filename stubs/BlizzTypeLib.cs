// Stand-in for the Blizz COM type library (the product's automation interface, only present where
// the product is installed): the application object that src/DataHelper/BlizzAPI.cs creates.
// BlizzApplicationClass is a plain application object, not a COM object, so the interop probe of
// ComApiCollector runs here.
using System;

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
    /// The application object. Its versions are those of the assembly it is built into; reading
    /// them before UnlockToken throws UnauthorizedAccessException.
    /// </summary>
    public class BlizzApplicationClass : BlizzApplication
    {
        private bool m_unlocked = false;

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
            return typeof(BlizzApplicationClass).Assembly.GetName().Version;
        }
    }
}
