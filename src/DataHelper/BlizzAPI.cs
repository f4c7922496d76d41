/*
 * Gives callers one shared Blizz COM automation object through Access. The first get that succeeds
 * creates the object, unlocks it and logs its versions, and later gets return the cached object
 * after one probe call. Any exception drops the cached object and tries again, for at most two
 * attempts per get, and after that null is returned.
 */
using System;
using System.Runtime.InteropServices;
using Blizz;

namespace SupportCollector.DataHelper
{
    /// <summary>
    /// Lazily creates and unlocks the Blizz COM automation object, then caches it for later calls.
    /// </summary>
    class BlizzAPI
    {
        /// <summary>
        /// Null until a get succeeds, and set back to null by every failure, so the next attempt
        /// builds a new object.
        /// </summary>
        private BlizzApplication m_api = null;

        /// <summary>
        /// Unlocks the Blizz API.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void UnlockBlizzAPI()
        {
            m_api.UnlockToken("{API-UNLOCK-TOKEN-PLACEHOLDER}");
        }

        /// <summary>
        /// Accesses the Blizz API.
        /// </summary>
        public BlizzApplication Access
        {
            get
            {
                // The same retry rule as FenneToAPI: any exception costs one of two attempts.
                const int retryCountCom = 2;
                int numRetries = retryCountCom;
                // Trace: a COMException on both attempts takes numRetries from 2 to 1 to 0 and
                // logs only on the second failure; then the loop ends and null is returned.
                do
                {
                    try
                    {
                        if (m_api == null)
                        {
                            m_api = new BlizzApplicationClass();
                            UnlockBlizzAPI();

                            Logger.WriteInfo(String.Format("API access: Blizz version is {0} - API version is {1}.", m_api.ApplicationVersion.ToString(), m_api.ApiVersion.ToString()));
                        }
                        // Reading a property of the cached object makes a failing COM call throw
                        // inside the try, so the object is dropped and rebuilt instead of being
                        // handed out.
                        int apiversion = m_api.ApiVersion.Major;
                        return m_api;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        m_api = null;
                        Logger.WriteError(String.Format("{0} : Error creating Blizz API ({1})", ToString(), e.ToString()));
                        --numRetries;
                    }
                    catch (COMException e)
                    {
                        m_api = null;

                        --numRetries;
                        if (numRetries == 0)
                        {
                            // COM errors are logged only on the last attempt, while the other two
                            // catches log on every attempt.
                            Logger.WriteError(String.Format("Could not access Blizz API. No API(Blizz Meeting Add-In for Outlook) installed? (HRESULT: " + e.ErrorCode.ToString("X") + ")({0})", e));
                        }
                    }
                    catch (Exception e)
                    {
                        m_api = null;
                        Logger.WriteError(String.Format("API Access: Unknown exception! ({0})", e));
                        --numRetries;
                    }
                } while (m_api == null && numRetries > 0);

                return m_api;
            }
        }
    }
}
