/*
 * Creates one COM application object on first use, unlocks it and logs its versions, then hands
 * the cached object out through Access, dropping and recreating it when a call on it throws.
 */
using System;
using System.Runtime.InteropServices;
using FenneTo;

namespace SupportCollector.DataHelper
{
    class FenneToAPI
    {
        /// <summary>
        /// Cached COM object; null until Access succeeds and reset to null by every failed attempt,
        /// so the next read starts over.
        /// </summary>
        private TvApplication m_api = null;

        /// <summary>
        /// Unlocks the FennetoAPI.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void UnlockFenneToAPI()
        {
            m_api.UnlockToken("{API-UNLOCK-TOKEN-PLACEHOLDER}");
        }

        /// <summary>
        /// Accesses the FenneTo API.
        /// </summary>
        public TvApplication Access
        {
            get
            {
                // Any exception costs one of two attempts.
                const int retryCountCom = 2;
                // Two attempts in total; when both fail the loop ends and Access returns null, so
                // callers must check for it.
                int numRetries = retryCountCom;
                do
                {
                    try
                    {
                        if (m_api == null)
                        {
                            m_api = new TvApplicationClass();
                            UnlockFenneToAPI();

                            Logger.WriteInfo(String.Format("API access: FenneTo version is {0} - API version is {1}.", m_api.ApplicationVersion.ToString(), m_api.ApiVersion.ToString()));
                        }
                        // Reading ApiVersion touches the object on every call, so a cached
                        // instance that no longer answers throws here and is discarded and rebuilt
                        // on the next attempt.
                        int apiversion = m_api.ApiVersion.Major;
                        return m_api;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        m_api = null;
                        Logger.WriteError(String.Format("{0} : Error creating FenneTo API ({1})", ToString(), e.ToString()));
                        --numRetries;
                    }
                    catch (COMException e)
                    {
                        m_api = null;

                        --numRetries;
                        // Only the last failed COM attempt is logged; an earlier one retries
                        // without a log line.
                        if (numRetries == 0)
                        {
                            Logger.WriteError(String.Format("Could not access FenneTo API. No API(FenneTo Meeting Add-In for Outlook) installed? (HRESULT: " + e.ErrorCode.ToString("X") + ")({0})", e));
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
