/*
 * Finds the router servers the newest installation last connected to and collects network
 * diagnostics for them into files under the temporary folder. Each public entry point scans that
 * installation's two log lists for server host names, using session lines or keep-alive lines, and
 * resolves the host found in each list with nslookup, writing the answer to a per-program file and
 * keeping the addresses in small arrays. It then starts one background thread per address that
 * runs tracert or WinMTR and, when tcping.exe is present, tcping, appending the output to static
 * string buffers under a shared lock. After joining the threads it appends each buffer to the file
 * for its list. Both entry points clear and fill the same static buffers, so they must not run at
 * the same time on this or any other instance.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace SupportCollector.DataHelper
{
    class RouterConnectionsHelper
    {
        /// <summary>
        /// Signature shared by FindRouterConnections and FindKeepAliveRouterConnections: scan one
        /// file, add at most one router to the map, and return the count plus one if this file
        /// added one.
        /// </summary>
        private delegate int FindConnections(String appData, ref SortedDictionary<int, String> routers, int numberOfRouters);
        /// <summary>
        /// Receives the tool output of one worker thread; each implementation appends to its own
        /// static buffer.
        /// </summary>
        private delegate void SaveTracertToLogFile(string data);

        /// <summary>
        /// Milliseconds, so 60 seconds, for tracert, WinMTR and nslookup to exit after their output
        /// has been read, before they are killed.
        /// </summary>
        private static int PROCESS_EXIT_TIMEOUT = 60000;
        /// <summary>
        /// Outer key is a program name that must appear in the newest install path; inner values
        /// are the installations whose output path fields get filled. The constructor keeps the
        /// caller's dictionary, so the caller sees those writes.
        /// </summary>
        private Dictionary<String, Dictionary<String, FenneToData>> g_tvPrograms = new Dictionary<String, Dictionary<String, FenneToData>>();
        /// <summary>
        /// Key is the newest version, whose major number selects installations and names the output
        /// folder; Value is its install path.
        /// </summary>
        private KeyValuePair<Version, String> g_newestInstallDir = new KeyValuePair<Version, String>(new Version("0.0.0"), "");
        /// <summary>
        /// Output file paths, set when the first router of a list is resolved. They stay null until
        /// then, which skips the join and the buffer write for that list, and once set they are
        /// kept for the life of the instance.
        /// </summary>
        private String g_LastRouterNslookupAppData = null;
        private String g_LastRouterNslookup = null;
        private String g_LastRouterNslookupKeepAliveAppData = null;
        private String g_LastRouterNslookupKeepAlive = null;
        /// <summary>
        /// When true WinMTR.exe replaces tracert.exe.
        /// </summary>
        private bool winMTRAvailable;
        /// <summary>
        /// Static, so shared by every instance. Worker threads append only under m_logLock; the
        /// entry points clear the buffers before starting threads and read them after joining.
        /// </summary>
        static string m_logTracertIPv4Queue = "";
        static string m_logTracertAppDataIPv4Queue = "";
        static string m_logTracertIPv6Queue = "";
        static string m_logTracertAppDataIPv6Queue = "";
        private static readonly object m_logLock = new object();
        private String g_tmpFilePath;
        /// <summary>
        /// Started by bare name, but only used when a file of this name exists in the application
        /// base directory.
        /// </summary>
        private String tcping = "tcping.exe";

        public RouterConnectionsHelper(String tmpFilePath, KeyValuePair<Version, String> newestInstallDir, ref Dictionary<String, Dictionary<String, FenneToData>> programs, bool winMTRAvailable)
        {
            this.g_newestInstallDir = newestInstallDir;
            this.g_tmpFilePath = tmpFilePath;
            this.g_tvPrograms = programs;
            this.winMTRAvailable = winMTRAvailable;
        }

        /// <summary>
        /// Keeps the last matching line, so each call adds at most one router. The key is the
        /// zero-based line number, so keys from different files can collide and
        /// SortedDictionary.Add would throw on a duplicate.
        /// </summary>
        private int FindRouterConnections(String appData, ref SortedDictionary<int, String> routers, int numberOfRouters)
        {
            // A path that merely contains ".log" anywhere is read; any other path returns the
            // count unchanged. A missing file throws out of this method, and no caller in this
            // class catches it.
            if (appData.Contains(".log"))
            {
                StreamReader logFile = new StreamReader(appData);
                String sLine = "";
                int i = 0;
                int last = -1;
                while ((sLine = logFile.ReadLine()) != null)
                {
                    // IP address of the server is logged as
                    // CommandHandlerRouting::CreateActiveSession(): outgoing session to 12345678-b9a4eb89-server1.fenneto.com:5938
                    // or
                    // CommandHandlerRouting::StartPassiveSession(): incoming session via fenneto.com (port 80) from server331.fenneto.com
                    if (sLine.Contains("CommandHandlerRouting"))
                    {
                        if (sLine.Contains("::StartPassiveSession(): incoming session via") || sLine.Contains("::CreateActiveSession(): outgoing session to") || sLine.Contains("::CreatePassiveSession(): incoming session via"))
                        {
                            // Splitting on spaces and commas leaves the host as one token, with
                            // any port still attached.
                            string[] logMessageParts = sLine.Split(new char[] { ' ', ',' });
                            foreach (string logMessagePart in logMessageParts)
                            {
                                // The dot is not escaped, so it matches any character, and Match
                                // finds the pattern anywhere in the token; a ":5938" port suffix
                                // is cut off the stored name. A later line replaces an earlier
                                // one, so the last router used is kept.
                                Regex regex = new Regex("server\\d+.fenneto.com");
                                if (regex.Match(logMessagePart).Success)
                                {
                                    // Remove on the starting key -1 or on an absent key does
                                    // nothing. Two matches on one line also work: the second frees
                                    // key i before adding it again.
                                    routers.Remove(last);
                                    last = i;
                                    // For example the token
                                    // "12345678-b9a4eb89-server1.fenneto.com:5938" is stored as
                                    // "12345678-b9a4eb89-server1.fenneto.com".
                                    routers.Add(i, logMessagePart.Split(':')[0]);
                                }
                            }
                        }
                    }
                    // Counts every line, matched or not, so the key is the zero-based line number
                    // of the kept match.
                    i++;
                }
                logFile.Close();
                // The count grows by one only if this file produced a match, which tells the
                // caller to stop.
                if (last >= 0)
                {
                    numberOfRouters++;
                }
            }
            return numberOfRouters;
        }

        /// <summary>
        /// Same scan as FindRouterConnections but for keep-alive connect lines, split only on
        /// spaces and storing the whole matching token, so any text joined to the host stays in the
        /// stored name.
        /// </summary>
        private int FindKeepAliveRouterConnections(String appData, ref SortedDictionary<int, String> routers, int numberOfRouters)
        {
            // Get last Router from Log
            // 1012 24-08-2012 08:07:02.210  4544 DEBUG KeepAliveSessionOutgoing::ConnectSuccessHandler(): sKeepAliveKeepAliveConnect to server479.fenneto.com
            if (appData.Contains(".log"))
            {
                StreamReader logFile = new StreamReader(appData);
                String sLine = "";
                int i = 0;
                int last = -1;
                while ((sLine = logFile.ReadLine()) != null)
                {
                    // Both fragments must appear on the same line; other lines only advance the
                    // line number.
                    if (sLine.Contains("KeepAliveSessionOutgoing::ConnectSuccessHandler():") && sLine.Contains("KeepAliveConnect to "))
                    {
                        string[] logMessageParts = sLine.Split(new char[] { ' ' });
                        foreach (string logMessagePart in logMessageParts)
                        {
                            Regex regex = new Regex("server\\d+.fenneto.com");
                            if (regex.Match(logMessagePart).Success)
                            {
                                routers.Remove(last);
                                last = i;
                                routers.Add(i, logMessagePart);
                            }
                        }
                    }
                    i++;
                }
                logFile.Close();
                if (last >= 0)
                {
                    numberOfRouters++;
                }
            }
            return numberOfRouters;
        }

        /// <summary>
        /// Get the router DNS entries from the log files and save them to a list
        /// If we found something, we break the loop
        /// </summary>
        private SortedDictionary<int, String> GetLastRouterDNSEntrysInLogfiles(FenneToData tvData, FindConnections findConnections)
        {
            // Stops at the first file that yields a router, so the returned map holds at most one
            // entry, keyed by its line number in that file; it is empty when no file matches.
            SortedDictionary<int, String> routers = new SortedDictionary<int, String>();
            int numberOfRouters = 0;
            foreach(String appData in tvData.logFiles)
            {
                numberOfRouters = findConnections(appData, ref routers, numberOfRouters);
                if (numberOfRouters >= 1)
                {
                    break;
                }
            }
            return routers;
        }

        /// <summary>
        /// Same as GetLastRouterDNSEntrysInLogfiles but over the AppData log list.
        /// </summary>
        private SortedDictionary<int, String> GetLastRouterDNSEntrysInAppData(FenneToData tvData, FindConnections findConnections)
        {
            SortedDictionary<int, String> routers = new SortedDictionary<int, String>();
            int numberOfRouters = 0;
            foreach (String appData in tvData.logFilesInAppdata)
            {
                numberOfRouters = findConnections(appData, ref routers, numberOfRouters);
                if (numberOfRouters >= 1)
                {
                    break;
                }
            }
            return routers;
        }

        private String TracertToRouter(String domainName, String ipVersion)
        {
            // Stays null if the tool prints nothing or fails; appending to null starts from an
            // empty string, so no null text ends up in the result.
            String returnValue = null;
            try
            {
                Process tracert = new Process();

                if (winMTRAvailable)
                {
                    Logger.WriteInfo(String.Format("{0}::TracertToRouter collect WinMTR.exe IPv" + ipVersion + " information from Address: " + domainName, ToString()));
                    tracert.StartInfo.FileName = "WinMTR.exe";
                    // WinMTR gets no IP-version switch, so ipVersion only appears in the log line
                    // here.
                    tracert.StartInfo.Arguments = "-r -d 60 " + domainName;
                }
                else
                {
                    Logger.WriteInfo(String.Format("{0}::TracertToRouter collect tracert.exe IPv" + ipVersion + " information from Address: " + domainName, ToString()));
                    tracert.StartInfo.FileName = "tracert.exe";
                    tracert.StartInfo.Arguments = ipVersion + domainName;
                }
                tracert.StartInfo.CreateNoWindow = true;
                tracert.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                tracert.StartInfo.UseShellExecute = false;
                tracert.StartInfo.RedirectStandardOutput = true;
                tracert.Start();
                StreamReader reader = tracert.StandardOutput;
                String line;

                // Reading all output first lets the process finish without blocking on a full
                // pipe; the wait below then bounds only its exit.
                while ((line = reader.ReadLine()) != null)
                {
                    returnValue += line + "\r\n";
                }

                tracert.WaitForExit(PROCESS_EXIT_TIMEOUT);
                if (!tracert.HasExited)
                {
                    Logger.WriteError(String.Format("{0}: collectNslookupData :: Process did not exit on time, was killed forcefully", ToString()));
                    tracert.Kill();
                }
                tracert.Close();
            }
            catch (Exception ex)
            {
                // Failures are logged and the partial or null text is returned, so an exception
                // does not leave the worker thread.
                Logger.WriteError(String.Format("{0}: Error in collecting TracertToRouter information ({1})", ToString(), ex.ToString()));
            }

            return returnValue;
        }

        private String PingToRouter(String domainName, String ipVersion)
        {
            String returnValue = null;

            // One tcping run per port, in this order, each run to completion before the next;
            // their outputs are joined into one text.
            int[] ports = { 80, 443, 843, 5938 };

            foreach (int port in ports)
            {
                Process ping = new Process();
                ping.StartInfo.FileName = tcping;
                ping.StartInfo.Arguments = ipVersion + " " + domainName + " " + port;
                ping.StartInfo.CreateNoWindow = true;
                ping.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                ping.StartInfo.UseShellExecute = false;
                ping.StartInfo.RedirectStandardOutput = true;
                ping.Start();
                StreamReader reader = ping.StandardOutput;
                String line;

                while ((line = reader.ReadLine()) != null)
                {
                    returnValue += line + "\r\n";
                }
                // Unlike the other tools no exit wait or timeout applies; reading to the end of
                // the output is what waits for each run.
                ping.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Runs nslookup on one host, appends the answer lines to the named file in the program's
        /// version folder, and stores the last IPv4 and last IPv6 address it sees at index c of the
        /// result arrays.
        /// </summary>
        private void GetNslookupInfoAndParse(KeyValuePair<int, String> dnsNames, KeyValuePair<String, Dictionary<String, FenneToData>> dictionary, ref String[] resultIPv4, int c, ref String[] resultIPv6, String filename)
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: collect nslookup.exe information from Address: " + dnsNames.Value, ToString()));
                Process nslookup = new Process();
                nslookup.StartInfo.FileName = "nslookup.exe";
                nslookup.StartInfo.Arguments = dnsNames.Value;
                nslookup.StartInfo.CreateNoWindow = true;
                nslookup.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                nslookup.StartInfo.UseShellExecute = false;
                nslookup.StartInfo.RedirectStandardOutput = true;
                nslookup.Start();
                StreamReader reader = nslookup.StandardOutput;
                bool isFound = false;
                String line;

                while ((line = reader.ReadLine()) != null)
                {
                    // nslookup first prints the resolver's own Server and Address lines; only
                    // lines from the Name line of the queried host onward are taken, and the match
                    // depends on the four spaces in that label.
                    if (line.Contains("Name:    " + dnsNames.Value))
                    {
                        isFound = true;
                    }
                    if (isFound)
                    {
                        line = line.Trim();
                        // After Trim the label starts the line, so removing 10 or 8 characters
                        // drops "Addresses:" or "Address:"; continuation lines of a multi-address
                        // answer carry no label and are kept whole.
                        if (line.Contains("Addresses:"))
                            line = line.Remove(0, 10);
                        else if (line.Contains("Address:"))
                            line = line.Remove(0, 8);
                        line = line.Trim();

                        // For example with temp path C:\t, key Prog and major 15 the file is
                        // C:\t\Prog_Version15\LastRouter.txt. The folder must exist already, else
                        // the writer throws and the catch below logs it.
                        String nslookupFile = g_tmpFilePath + "\\" + dictionary.Key + "_Version" + g_newestInstallDir.Key.Major.ToString() + "\\" + filename;

                        // Opened in append mode for each line, so the file grows across hosts and
                        // calls.
                        using (TextWriter tr = new StreamWriter(nslookupFile, true))
                        {
                            tr.WriteLine(line);
                        }

                        // Lines naming a server, such as the Name line itself, and blank lines go
                        // only to the file. A line with a dot counts as IPv4, otherwise one with a
                        // colon as IPv6; each overwrites index c, so the last address of each kind
                        // is kept.
                        if (!line.Contains("server") && (line != ""))
                        {
                            if (line.Contains("."))
                            {
                                resultIPv4[c] = line;
                            }
                            else if (line.Contains(":"))
                            {
                                resultIPv6[c] = line;
                            }
                        }
                    }
                }

                nslookup.WaitForExit(PROCESS_EXIT_TIMEOUT);
                if (!nslookup.HasExited)
                {
                    Logger.WriteError(String.Format("{0}: NsLookUpServerFromLogFile::Process did not exit on time, was killed forcefully", ToString()));
                    nslookup.Kill();
                }
                nslookup.Close();

            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Error in collecting NsLookUpServerFromLogFile ({1})", ToString(), ex.ToString()));
            }
        }
        
        /// <summary>
        /// Get lookup information from latest logfile
        /// LastRouter + LastRouterAppData
        /// </summary>
        private void NsLookUpServerFromLogFile(ref String[] resultIPv4AppData, ref String[] resultIPv6AppData, ref String[] resultIPv4, ref String[] resultIPv6)
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting NsLookUpServerFromLogFile", ToString()));

            foreach (var dictionary in g_tvPrograms)
            {
                foreach (var tvData in dictionary.Value)
                {
                    if (tvData.Value.m_version != null)
                    {
                        // get version of installed TV
                        String newestVersion = tvData.Value.m_version.Remove(0, 7);
                        // get install dir of latest installed fenneto
                        bool newestDir = g_newestInstallDir.Value.ToUpper().Contains(dictionary.Key.ToUpper());

                        // The text left after the first seven characters must contain the newest
                        // major number as a substring, such as "15" in "15.20.3", and the program
                        // key must occur in the newest install path, compared without case. The
                        // Remove above throws on version text shorter than seven characters.
                        if (newestVersion.Contains(g_newestInstallDir.Key.Major.ToString()) & newestDir)
                        {
                            FindConnections findConnections = new FindConnections(FindRouterConnections);
                            // Each map holds at most one entry, so c stays 0 and only index 0 of
                            // the result arrays is filled; a later matching installation
                            // overwrites both the addresses and the path fields.
                            SortedDictionary<int, String> lastRoutersAppData = GetLastRouterDNSEntrysInAppData(tvData.Value, findConnections);
                            SortedDictionary<int, String> lastRouters = GetLastRouterDNSEntrysInLogfiles(tvData.Value, findConnections);

                            int c = 0;
                            foreach (KeyValuePair<int, String> dnsNames in lastRoutersAppData)
                            {
                                GetNslookupInfoAndParse(dnsNames, dictionary, ref resultIPv4AppData, c, ref resultIPv6AppData, "LastRouterAppData.txt");
                                // The path is recorded on the first host only, which is what later
                                // lets LastRouterConnections join the threads and append their
                                // output to this file.
                                if (c == 0)
                                {
                                    Logger.WriteInfo(String.Format("{0}: Collected " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouterAppData", ToString()));
                                    g_LastRouterNslookupAppData = g_tmpFilePath + "\\" + dictionary.Key + "_Version" + g_newestInstallDir.Key.Major.ToString() + "\\LastRouterAppData.txt";
                                    tvData.Value.m_LastRouterConnectionsInAppData = g_LastRouterNslookupAppData;
                                }
                                c += 1;
                            }

                            c = 0;
                            foreach (KeyValuePair<int, String> dnsNames in lastRouters)
                            {
                                GetNslookupInfoAndParse(dnsNames, dictionary, ref resultIPv4, c, ref resultIPv6, "LastRouter.txt");
                                if (c == 0)
                                {
                                    Logger.WriteInfo(String.Format("{0}: Collected " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouter", ToString()));
                                    g_LastRouterNslookup = g_tmpFilePath + "\\" + dictionary.Key + "_Version" + g_newestInstallDir.Key.Major.ToString() + "\\LastRouter.txt";
                                    tvData.Value.m_LastRouterConnections = g_LastRouterNslookup;
                                }
                                c += 1;
                            }

                            // Only the AppData map is checked, so a router found only in the other
                            // list still logs nothing found.
                            if (lastRoutersAppData.Count == 0)
                            {
                                Logger.WriteInfo(String.Format("{0}: Nothing found for " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouterInfomration", ToString()));
                            }
                        }
                    }
                }
            }
            Logger.WriteInfo(String.Format("{0}: End collecting NsLookUpServerFromLogFile", ToString()));
        }

        /// <summary>
        /// Blocks until every given thread ends; there is no timeout.
        /// </summary>
        private void JoinThreads(List<Thread> workerThreads)
        {
            foreach (Thread thread in workerThreads)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Starts one background thread per non-empty address and adds it to workerThreads. The
        /// caller passes the same list for the IPv4 and IPv6 calls of one log list, so one join
        /// covers both.
        /// </summary>
        private void StartThreadsForEachIpAddress(string[] resultIPAddresses, ref List<Thread> workerThreads, string ipVersion, SaveTracertToLogFile SaveToLogFile)
        {
            foreach (string ipAddress in resultIPAddresses)
            {
                if ((ipAddress != null) && (ipAddress != ""))
                {
                    // The foreach variable is fresh in each iteration, so each thread sees its own
                    // address.
                    Thread workerThread = new Thread(() => {
                        SaveToLogFile(TracertToRouter(ipAddress, ipVersion));
                        // tcping runs only after tracert or WinMTR has finished for this address,
                        // and only when the file sits in the application base directory.
                        if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tcping)))
                        {
                            SaveToLogFile(PingToRouter(ipAddress, ipVersion));
                        }
                    });
                    workerThreads.Add(workerThread);
                    // Background threads do not keep the process alive if it ends before they are
                    // joined.
                    workerThread.IsBackground = true;
                    workerThread.Start();
                }
            }
        }

        private static void SaveLogTracertAppData(string data)
        {
            // String += reads, concatenates and writes back; the lock stops two threads from
            // losing each other's text. One lock guards all four buffers.
            lock (m_logLock)
            {
                m_logTracertAppDataIPv4Queue += data;
            }
        }

        private static void SaveLogTracert(string data)
        {
            lock (m_logLock)
            {
                m_logTracertIPv4Queue += data;
            }
        }

        private static void SaveLogTracertAppDataIPv6(string data)
        {
            lock (m_logLock)
            {
                m_logTracertAppDataIPv6Queue += data;
            }
        }

        private static void SaveLogTracertIPv6(string data)
        {
            lock (m_logLock)
            {
                m_logTracertIPv6Queue += data;
            }
        }

        public void LastRouterConnections()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting PingToLastRouters", ToString()));
            // Five slots each, though the lookup fills only index 0.
            String[] resultIPv4 = new String[5];
            String[] resultIPv6 = new String[5];
            String[] resultIPv4AppData = new String[5];
            String[] resultIPv6AppData = new String[5];

            // Look up all the ip address in the latest logfile and save them to list
            NsLookUpServerFromLogFile(ref resultIPv4AppData, ref resultIPv6AppData, ref resultIPv4, ref resultIPv6);

            List<Thread> threadsAppData = new List<Thread>();
            List<Thread> threads = new List<Thread>();

            // Clearing the static buffers drops output left from an earlier run before new threads
            // start adding to them.
            m_logTracertAppDataIPv4Queue = "";
            m_logTracertIPv4Queue = "";
            m_logTracertAppDataIPv6Queue = "";
            m_logTracertIPv6Queue = "";

            SaveTracertToLogFile SaveToLogFilerDelegate = new SaveTracertToLogFile(SaveLogTracert);
            // IPv4 and IPv6 threads for the same log list share one thread list and one output
            // file, but fill separate buffers.
            StartThreadsForEachIpAddress(resultIPv4, ref threads, "-4 ", SaveToLogFilerDelegate);
            SaveTracertToLogFile SaveToLogFilev6Delegate = new SaveTracertToLogFile(SaveLogTracertIPv6);
            StartThreadsForEachIpAddress(resultIPv6, ref threads, "-6 ", SaveToLogFilev6Delegate);
            SaveTracertToLogFile SaveToLogFilerAppDataDelegate = new SaveTracertToLogFile(SaveLogTracertAppData);
            StartThreadsForEachIpAddress(resultIPv4AppData, ref threadsAppData, "-4 ", SaveToLogFilerAppDataDelegate);
            SaveTracertToLogFile SaveToLogFilev6AppDataDelegate = new SaveTracertToLogFile(SaveLogTracertAppDataIPv6);
            StartThreadsForEachIpAddress(resultIPv6AppData, ref threadsAppData, "-6 ", SaveToLogFilev6AppDataDelegate);

            // The join happens only when a file path was recorded; in this method a path is set
            // whenever an address lookup ran, so without one no threads were started for this
            // list.
            if (g_LastRouterNslookupAppData != null)
            {
                JoinThreads(threadsAppData);
                // IPv4 output is appended first and then IPv6, each as one block after the
                // nslookup lines already in the file.
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupAppData, true))
                    tr.WriteLine(m_logTracertAppDataIPv4Queue);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupAppData, true))
                    tr.WriteLine(m_logTracertAppDataIPv6Queue);
            }

            if (g_LastRouterNslookup != null)
            {
                JoinThreads(threads);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookup, true))
                    tr.WriteLine(m_logTracertIPv4Queue);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookup, true))
                    tr.WriteLine(m_logTracertIPv6Queue);
            }

            Logger.WriteInfo(String.Format("{0}: End collecting PingToLastRouters", ToString()));
        }
        
        /// <summary>
        /// Keep-alive counterpart of NsLookUpServerFromLogFile, resolving the host found in each
        /// log list and writing to the LastRouterKeepAlive files.
        /// </summary>
        private void NsLookUpServerFromLogFileKeepAlive(ref String[] resultIPv4AppData, ref String[] resultIPv6AppData, ref String[] resultIPv4, ref String[] resultIPv6)
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting NsLookUpServerFromLogFileKeepAlive", ToString()));

            foreach (var dictionary in g_tvPrograms)
            {
                foreach (var tvData in dictionary.Value)
                {
                    if (tvData.Value.m_version != null)
                    {
                        // get version of installed TV
                        String newestVersion = tvData.Value.m_version.Remove(0, 7);
                        // get install dir of latest installed fenneto
                       bool newestDir = g_newestInstallDir.Value.ToUpper().Contains(dictionary.Key.ToUpper());

                       // Same selection of the newest installation as in
                       // NsLookUpServerFromLogFile.
                       if (newestVersion.Contains(g_newestInstallDir.Key.Major.ToString()) & newestDir)
                        {
                            FindConnections findConnections = new FindConnections(FindKeepAliveRouterConnections);
                            // Despite the names, lastRouter comes from the AppData log list and
                            // feeds the AppData file and arrays, while lastRouterAppData comes
                            // from the other list.
                            SortedDictionary<int, String> lastRouter = GetLastRouterDNSEntrysInAppData(tvData.Value, findConnections);
                            SortedDictionary<int, String> lastRouterAppData = GetLastRouterDNSEntrysInLogfiles(tvData.Value,findConnections);

                            int c = 0;
                            foreach (KeyValuePair<int, String> dnsNames in lastRouter)
                            {
                                // c is raised only after a whole matching installation, so it is 0
                                // for the first one; a second matching installation that yields
                                // any router returns here at once, before the closing log line.
                                if (c == 1)
                                {
                                    return;
                                }
                                GetNslookupInfoAndParse(dnsNames, dictionary, ref resultIPv4AppData, c, ref resultIPv6AppData, "LastRouterKeepAliveAppData.txt");
                                if (c == 0)
                                {
                                    Logger.WriteInfo(String.Format("{0}: Collected " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouterKeepAliveAppData", ToString()));
                                    g_LastRouterNslookupKeepAliveAppData = g_tmpFilePath + "\\" + dictionary.Key + "_Version" + g_newestInstallDir.Key.Major.ToString() + "\\LastRouterKeepAliveAppData.txt";
                                    tvData.Value.m_LastRouterConnectionsInKeepAliveAppData = g_LastRouterNslookupKeepAliveAppData;
                                }
                            }

                            foreach (KeyValuePair<int, String> dnsNames in lastRouterAppData)
                            {
                                if (c == 1)
                                {
                                    return;
                                }
                                GetNslookupInfoAndParse(dnsNames, dictionary, ref resultIPv4, c, ref resultIPv6, "LastRouterKeepAlive.txt");
                                if (c == 0)
                                {
                                    Logger.WriteInfo(String.Format("{0}: Collected " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouterInfomrationKeepAlive", ToString()));
                                    g_LastRouterNslookupKeepAlive = g_tmpFilePath + "\\" + dictionary.Key + "_Version" + g_newestInstallDir.Key.Major.ToString() + "\\LastRouterKeepAlive.txt";
                                    tvData.Value.m_LastRouterConnectionsKeepAlive = g_LastRouterNslookupKeepAlive;
                                }
                            }
                            
                            // Log if nothing is found
                            if (lastRouter.Count == 0)
                            {
                                Logger.WriteInfo(String.Format("{0}: Nothing found for " + dictionary.Key + " " + g_newestInstallDir.Key.ToString() + " LastRouterInfomration", ToString()));
                            }
                            c += 1;
                        }
                    }
                }
            }
            Logger.WriteInfo(String.Format("{0}: End collecting NsLookUpServerFromLogFileKeepAlive", ToString()));
        }

        /// <summary>
        /// Keep-alive counterpart of LastRouterConnections: same threads and buffers, but the
        /// output goes to the keep-alive files.
        /// </summary>
        public void LastKeepAliveRouters()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting LastKeepAliveRouters", ToString()));
            String[] resultIPv4 = new String[5];
            String[] resultIPv6 = new String[5];
            String[] resultIPv4AppData = new String[5];
            String[] resultIPv6AppData = new String[5];

            // Look up all the ip address in the latest logfile and save them to list
            NsLookUpServerFromLogFileKeepAlive(ref resultIPv4AppData, ref resultIPv6AppData, ref resultIPv4, ref resultIPv6);

            List<Thread> threadsAppData = new List<Thread>();
            List<Thread> threads = new List<Thread>();

            // Resets the same buffers LastRouterConnections uses, so the two must not overlap.
            m_logTracertAppDataIPv4Queue = "";
            m_logTracertIPv4Queue = "";
            m_logTracertAppDataIPv6Queue = "";
            m_logTracertIPv6Queue = "";

            SaveTracertToLogFile SaveToLogFilerDelegate = new SaveTracertToLogFile(SaveLogTracert);
            StartThreadsForEachIpAddress(resultIPv4, ref threads, "-4 ", SaveToLogFilerDelegate);
            SaveTracertToLogFile SaveToLogFilev6Delegate = new SaveTracertToLogFile(SaveLogTracertIPv6);
            StartThreadsForEachIpAddress(resultIPv6, ref threads, "-6 ", SaveToLogFilev6Delegate);
            SaveTracertToLogFile SaveToLogFilerAppDataDelegate = new SaveTracertToLogFile(SaveLogTracertAppData);
            StartThreadsForEachIpAddress(resultIPv4AppData, ref threadsAppData, "-4 ", SaveToLogFilerAppDataDelegate);
            SaveTracertToLogFile SaveToLogFilev6AppDataDelegate = new SaveTracertToLogFile(SaveLogTracertAppDataIPv6);
            StartThreadsForEachIpAddress(resultIPv6AppData, ref threadsAppData, "-6 ", SaveToLogFilev6AppDataDelegate);

            if (g_LastRouterNslookupKeepAliveAppData != null)
            {
                JoinThreads(threadsAppData);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupKeepAliveAppData, true))
                    tr.WriteLine(m_logTracertAppDataIPv4Queue);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupKeepAliveAppData, true))
                    tr.WriteLine(m_logTracertAppDataIPv6Queue);
            }

            if (g_LastRouterNslookupKeepAlive != null)
            {
                JoinThreads(threads);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupKeepAlive, true))
                    tr.WriteLine(m_logTracertIPv4Queue);
                using (TextWriter tr = new StreamWriter(g_LastRouterNslookupKeepAlive, true))
                    tr.WriteLine(m_logTracertIPv6Queue);
            }

            Logger.WriteInfo(String.Format("{0}: End collecting LastKeepAliveRouters", ToString()));
        }
    }
}
