// Stand-in for the rest of the FenneTo COM type library (the product's automation interface, only
// present where the product is installed): the types that src/FenneTo/BelmeBex_GeneratedIL.cs and
// src/DataHelper/FenneToAPI.cs use. TvApplicationClass is a plain application object, not a COM
// object, so the interop probe of ComApiCollector runs here.
using System;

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
    /// The application object. Its versions are those of the assembly it is built into; reading
    /// them before UnlockToken throws UnauthorizedAccessException.
    /// </summary>
    public class TvApplicationClass : TvApplication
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
            return typeof(TvApplicationClass).Assembly.GetName().Version;
        }
    }
}
