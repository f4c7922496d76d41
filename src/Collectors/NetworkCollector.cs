/*
 * Gathers a snapshot of the machine's network state: adapter settings from WMI, the output of
 * Windows command-line tools written to text files in one folder, the public IPv4 and IPv6
 * addresses fetched over HTTP, and a copy of the hosts file. The constructor fixes all output
 * paths and creates the folder. StartCollecting runs each step in a fixed order on the calling
 * thread, and GetCollectedData wraps the paths, the adapter list and the ECN state in a
 * NetworkCollectorModel. Trace work runs on background threads that report through static,
 * lock-guarded buffers, and those buffers are flushed to files and to Logger only after every
 * thread has been joined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using Language = SupportCollector.Language;
using SupportCollector.Wizzard.Pages;

namespace SupportCollector.Collectors
{
    /// <summary>
    /// Each instance writes into one folder. File names are fixed, except the two trace files,
    /// whose names switch when winMTRAvailable is true.
    /// </summary>
    class NetworkCollector : Collector
    {
        /// <summary>
        /// Default output file names, combined with the folder in the constructor. The two tracert
        /// names are reassigned inside collectTracertData when winMTRAvailable is set.
        /// </summary>
        private string m_ipConfigName = "ipconfig.txt";
        private string m_tracertNamev4 = "tracertV4.txt";
        private string m_tracertNamev6 = "tracertV6.txt";
        private string m_routeTableName = "routetable.txt";
        private string m_hostsFileName = "hosts.txt";
        private string m_nslookupName = "nslookup.txt";
        /// <summary>
        /// Passed straight through as the first command-line argument to tracert and the tcping
        /// executable to pick the IP family. collectTracertData also compares against IPv4 to
        /// decide which file name to switch.
        /// </summary>
        private const string IPv4 = "-4";
        private const string IPv6 = "-6";
        private string m_ipConfigPath;
        private string m_tracertPathV4;
        private string m_tracertPathV6;
        private string m_routeTablePath;
        private string m_hostsFilePath;
        private string m_nslookupPath;
        private string m_hostFilePathWindows = @"c:\Windows\System32\drivers\etc\hosts";
        private bool winMTRAvailable;
        /// <summary>
        /// Milliseconds (60 seconds) that each external process gets to exit after its output has
        /// been read, before it is killed.
        /// </summary>
        private static int PROCESS_EXIT_TIMEOUT = 60000;
        /// <summary>
        /// Targets for the background trace threads, one thread per entry. The last entry of each
        /// array is the only host PingToRouter probes on a single port; every other host gets the
        /// four-port list.
        /// </summary>
        private string[] m_tracertAdressesIpv4 = { "master.fenneto.com", "ping3.fenneto.com", "8.8.8.8" };
        private string[] m_tracertAdressesIpv6 = { "master.fenneto.com", "ping3.fenneto.com", "2001:4860:4860::8888" };
        /// <summary>
        /// Each name is looked up once, in array order, on the calling thread while the trace
        /// threads run. All results are appended to one file.
        /// </summary>
        private string[] m_nslookupAdresses = { "master.fenneto.com", "master.dyngate.com", "master2.fenneto.com", "master3.fenneto.com", "master4.fenneto.com",
                                                "master5.fenneto.com", "master6.fenneto.com", "master7.fenneto.com", "master8.fenneto.com", "master9.fenneto.com",
                                                "master10.fenneto.com", "master11.fenneto.com", "master12.fenneto.com", "master13.fenneto.com", "master14.fenneto.com",
                                                "master15.fenneto.com", "master16.fenneto.com", "google.com" };
        /// <summary>
        /// Static buffers shared by all trace threads and all instances. Each worker appends its
        /// whole result under m_tracertV4Lock or m_tracertV6Lock. CollectCmdNetworkData clears them
        /// at the start and writes them out after the joins.
        /// </summary>
        private static string m_logTracertIPv4Queue = "";
        private static string m_logTracertIPv6Queue = "";
        private static readonly object m_tracertV4Lock = new object();
        private static readonly object m_tracertV6Lock = new object();
        /// <summary>
        /// Log lines from worker threads are queued here, guarded by locking the list itself. They
        /// are replayed to Logger on the calling thread after the joins.
        /// </summary>
        private static List<string> m_LoggerInfoQueue = new List<string>();
        private static List<string> m_LoggerErrorQueue = new List<string>();
        /// <summary>
        /// Output folder; every path field is derived from it in the constructor.
        /// </summary>
        public string m_networkDataFilePath { get; set; }
        private Uri m_serviceAdress = new Uri("http://checkip.dyndns.com/");
        private Language.SingleAssemblyComponentResourceManager resManager = new Language.SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Filled by CollectNetworkAdapter and only ever appended to, so calling StartCollecting
        /// twice yields duplicate adapters.
        /// </summary>
        public List<NetworkAdapterData> m_adapterData = new List<NetworkAdapterData>();
        /// <summary>
        /// Stays null unless checkEcnStatus finds an ECN line saying enabled (true) or disabled
        /// (false). It is passed to the model unchanged.
        /// </summary>
        private bool? m_ecnState = null;
        /// <summary>
        /// Holds whichever public address was parsed last. The IPv6 step overwrites the IPv4 value,
        /// and only the static NetworkAdapterData fields keep both.
        /// </summary>
        private IPAddress m_Ip;
        private WebClient m_WebClient;

        /// <summary>
        /// Derives every output path from p_tmpFilePath and creates the folder if needed, so later
        /// steps can open writers without checking. Nothing is collected here.
        /// </summary>
        public NetworkCollector(bool winMTRAvailable, string p_tmpFilePath)
        {
            Logger.WriteInfo(string.Format("########## {0} ##########", ToString()));
            m_networkDataFilePath = p_tmpFilePath;

            m_ipConfigPath = Path.Combine(m_networkDataFilePath, m_ipConfigName);
            m_tracertPathV4 = Path.Combine(m_networkDataFilePath, m_tracertNamev4);
            m_tracertPathV6 = Path.Combine(m_networkDataFilePath, m_tracertNamev6);
            m_routeTablePath = Path.Combine(m_networkDataFilePath, m_routeTableName);
            m_hostsFilePath = Path.Combine(m_networkDataFilePath, m_hostsFileName);
            m_nslookupPath = Path.Combine(m_networkDataFilePath, m_nslookupName);

            if (!Directory.Exists(m_networkDataFilePath))
            {
                Directory.CreateDirectory(m_networkDataFilePath);
            }

            this.winMTRAvailable = winMTRAvailable;
        }

        public override string ToString()
        {
            return "NetworkCollector";
        }

        /// <summary>
        /// Returns the model type this collector produces, not the collector's own runtime type.
        /// </summary>
        public override Type GetType()
        {
            return typeof(NetworkCollectorModel);
        }

        /// <summary>
        /// Runs every step in sequence. The adapter, public-address and hosts steps catch and log
        /// their own exceptions, so a failure in them does not stop the later steps. The adapter
        /// list and ECN state read by GetCollectedData are only filled once this returns.
        /// </summary>
        public override void StartCollecting()
        {
            Logger.WriteInfo(string.Format("{0}: Start collecting", ToString()));

            Logger.WriteInfo(string.Format("{0}: Start collecting network adapter data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_network_adapter"));
            CollectNetworkAdapter();

            Logger.WriteInfo(string.Format("{0}: Start collecting network data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_network_data"));
            CollectCmdNetworkData();

            Logger.WriteInfo(string.Format("{0}: Start collecting public IPv4 data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_public_ipv4"));
            collectPublicIpv4Data();

            Logger.WriteInfo(string.Format("{0}: Start collecting public IPv6 data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_public_ipv6"));
            collectPublicIpv6Data();

            Logger.WriteInfo(string.Format("{0}: Start collecting host file", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_host_file"));
            collectHostsFile();

            Logger.WriteInfo(string.Format("{0}: End collecting", ToString()));
        }

        /// <summary>
        /// Returns the paths whether or not the files were written; for example hosts.txt is named
        /// even when no hosts file was copied. The trace paths carry the winMTR names only after
        /// collecting has run.
        /// </summary>
        public override CollectorModel GetCollectedData()
        {
            return new NetworkCollectorModel(m_ipConfigPath, m_tracertPathV4, m_tracertPathV6, m_adapterData, m_hostsFilePath, m_routeTablePath, m_nslookupPath, m_ecnState);
        }

        private string tcping = "tcping.exe";

        /// <summary>
        /// Starts one background thread per trace target (three IPv4, three IPv6), then runs
        /// ipconfig, route, nslookup and the ECN check on the calling thread while those threads
        /// work. Only after joining every thread does it append the buffered trace text to the two
        /// trace files and replay the queued log lines, so the files and the log are written from
        /// one thread.
        /// </summary>
        private void CollectCmdNetworkData()
        {
            List<Thread> tDataThreads = new List<Thread>();

            // Resetting the static buffers before any thread starts keeps text and log lines from
            // an earlier run from being written again, since static fields outlive the instance.
            m_LoggerErrorQueue = new List<string>();
            m_LoggerInfoQueue = new List<string>();
            m_logTracertIPv4Queue = "";
            m_logTracertIPv6Queue = "";

            Logger.WriteInfo(string.Format("{0}: Start collecting tracert V4 data", ToString()));

            foreach(string adress in m_tracertAdressesIpv4)
            {
                // The trace result is buffered before the port probes, so within one target the
                // trace precedes its probe output. Text from other targets can still land in
                // between, depending on thread timing.
                Thread tDataThread = new Thread(() =>
                {
                    saveLogTracertV4(collectTracertData(adress, IPv4));

                    // Port probes run only when the tcping executable sits in the application's
                    // base directory; otherwise only the trace is recorded.
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tcping)))
                    {
                        saveLogTracertV4(PingToRouter(adress, IPv4));
                    }
                });

                tDataThreads.Add(tDataThread);
                // Background threads do not keep the process alive if the application exits before
                // the joins complete.
                tDataThread.IsBackground = true;
                tDataThread.Start();
            }

            Logger.WriteInfo(string.Format("{0}: Start collecting tracert V6 data", ToString()));

            foreach(string adress in m_tracertAdressesIpv6)
            {
                Thread tDataThread = new Thread(() =>
                {
                    saveLogTracertV6(collectTracertData(adress, IPv6));
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tcping)))
                    {
                        saveLogTracertV6(PingToRouter(adress, IPv6));
                    }
                });

                tDataThreads.Add(tDataThread);
                tDataThread.IsBackground = true;
                tDataThread.Start();
            }

            Logger.WriteInfo(string.Format("{0}: Start collecting ip config data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_ipconfig"));
            collectIpConfigData();

            Logger.WriteInfo(string.Format("{0}: Start collecting routing table data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_routing_table"));
            collectRoutingTable();

            Logger.WriteInfo(string.Format("{0}: Start collecting nslookup data", ToString()));
            CollectingPage.addListbox1(resManager.GetString("collecting_nslookup"));
            foreach(string adress in m_nslookupAdresses)
            {
                collectNslookupData(adress);
            }

            Logger.WriteInfo(string.Format("{0}: Checking for ECN status", ToString()));
            CollectingPage.addListbox1(resManager.GetString("checking_ecn"));
            // The trace status lines are posted here because the traces are still running; the
            // joins below are where the caller waits for them.
            checkEcnStatus();
            CollectingPage.addListbox1(resManager.GetString("collecting_tracertv4"));
            CollectingPage.addListbox1(resManager.GetString("collecting_tracertv6"));

            // Join waits without a timeout, so this continues only when every worker has finished
            // both its trace and its probes.
            foreach(Thread thread in tDataThreads)
            {
                thread.Join();
            }

            // Written after the joins because collectTracertData may have switched
            // m_tracertPathV4/V6 to the winMTR names on a worker thread. The file is opened in
            // append mode, so rerunning into the same folder adds to it.
            using (TextWriter writeTracertV4 = new StreamWriter(m_tracertPathV4, true))
            {
                writeTracertV4.WriteLine(getLogTracertV4());
            }

            using (TextWriter writeTracertV6 = new StreamWriter(m_tracertPathV6, true))
            {
                writeTracertV6.WriteLine(getLogTracertV6());
            }

            // Replays worker log lines in queue order: all info lines first, then all errors.
            // Their original interleaving is not kept.
            foreach (string message in m_LoggerInfoQueue)
            {
                Logger.WriteInfo(message);
            }

            foreach (string error in m_LoggerErrorQueue)
            {
                Logger.WriteError(error);
            }
        }

        /// <summary>
        /// Runs ipconfig with redirected output and copies it line by line into the ipconfig file,
        /// overwriting any earlier file. Reading to end of stream first means the wait starts only
        /// once the tool has closed its output. The timeout then kills a process that still hangs.
        /// </summary>
        private void collectIpConfigData()
        {
            try
            {
                Logger.WriteInfo(string.Format("{0}: collect ipconfig.exe v4 information", ToString()));
                Process process = new Process();
                process.StartInfo.FileName = "ipconfig.exe";
                //Param /All wird nicht von allen OS unterstützt... Wird dann nicht geprüft
                if(!(DataHelper.Helper.GetWinVersion() == DataHelper.Helper.WinVersion.WinME))
                    process.StartInfo.Arguments = "/All";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                StreamReader sOut = process.StandardOutput;

                using (TextWriter writeIpConfig = new StreamWriter(m_ipConfigPath))
                {
                    String output;
                    while ((output = sOut.ReadLine()) != null)
                    {
                        writeIpConfig.WriteLine(output);
                    }

                    //Wait until process ends
                    process.WaitForExit(PROCESS_EXIT_TIMEOUT);

                    if (!process.HasExited)
                    {
                        Logger.WriteError(
                            string.Format(
                                "{0}: collectIpConfigDataV4 :: Process did not exit on time, was killed forcefully",
                                ToString()));

                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in collecting Network information ({1})", ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Worker-thread entry point for log lines; it locks the list it appends to.
        /// </summary>
        private static void saveLoggerInfoData(string data)
        {
            lock (m_LoggerInfoQueue)
            {
                m_LoggerInfoQueue.Add(data);
            }
        }

        private static void saveLoggerErrorData(string data)
        {
            lock (m_LoggerErrorQueue)
            {
                m_LoggerErrorQueue.Add(data);
            }
        }

        /// <summary>
        /// Each call appends one whole result under the lock, so concurrent threads never
        /// interleave inside a string. A null result appends nothing, because string concatenation
        /// treats null as empty.
        /// </summary>
        private static void saveLogTracertV4(string data)
        {
            lock (m_tracertV4Lock)
            {
                m_logTracertIPv4Queue += data;
            }
        }

        private static void saveLogTracertV6(string data)
        {
            lock (m_tracertV6Lock)
            {
                m_logTracertIPv6Queue += data;
            }
        }

        /// <summary>
        /// Read without the lock; the only caller uses it after every writer thread has been
        /// joined.
        /// </summary>
        private static string getLogTracertV6()
        {
            return m_logTracertIPv6Queue;
        }

        private static string getLogTracertV4()
        {
            return m_logTracertIPv4Queue;
        }

        /// <summary>
        /// Runs either winMTR (when winMTRAvailable) or tracert against one address and returns its
        /// stdout joined with CRLF, or null if nothing was read. It is called from worker threads,
        /// so it logs only through the queues. Exceptions are caught and queued, and whatever was
        /// gathered so far is returned.
        /// </summary>
        private string collectTracertData(string adress, string ipVersion)
        {
            string rValue = null;
            try
            {
                Process process = new Process();

                if (winMTRAvailable)
                {
                    // ipVersion only chooses which output file name switches to the winMTR name.
                    // It is not passed on the winMTR command line, so both families run the same
                    // command for the host names the two arrays share.
                    if (ipVersion == IPv4)
                    {
                        m_tracertNamev4 = "winMTRV4.txt";
                        m_tracertPathV4 = Path.Combine(m_networkDataFilePath, m_tracertNamev4);
                    }
                    else
                    {
                        m_tracertNamev6 = "winMTRV6.txt";
                        m_tracertPathV6 = Path.Combine(m_networkDataFilePath, m_tracertNamev6);
                    }

                    saveLoggerInfoData("NetworkCollector: collect WinMTR.exe IPv4 information from " + adress);
                    process.StartInfo.FileName = "winMTR.exe";
                    process.StartInfo.Arguments = "-r -d 60 " + adress;
                    // rValue is still null here; += treats it as empty, so the result begins with
                    // the address followed by CRLF.
                    rValue += adress + "\r\n";
                }
                else
                {
                    saveLoggerInfoData("NetworkCollector: collect tracert.exe IPv4 information from " + adress);
                    process.StartInfo.FileName = "tracert.exe";
                    // For example, ipVersion "-6" and host h give the argument string "-6 h".
                    process.StartInfo.Arguments = ipVersion + " " + adress;
                }

                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                StreamReader sOut = process.StandardOutput;
                String output;
                while ((output = sOut.ReadLine()) != null)
                {
                    rValue += output + "\r\n";
                }

                //Wait until process ends
                process.WaitForExit(PROCESS_EXIT_TIMEOUT);

                // HasExited is checked after the bounded wait. A still-running process is killed
                // and noted in the error queue, and the output read so far is kept.
                if (!process.HasExited)
                {
                    saveLoggerErrorData("NetworkCollector: collectTracertDataIPv4 ( " + adress + " ) : Process did not exit on time, was killed forcefully");
                    process.Kill();
                }
                process.Dispose();

            }
            catch (Exception ex)
            {
                saveLoggerErrorData("NetworkCollector: Error in collecting Network information ({1})" + ex.ToString());
            }

            return rValue;
        }

        /// <summary>
        /// Runs the tcping executable once per port against domainName and concatenates all
        /// outputs. The two literal resolver addresses are probed only on port 53; any other name
        /// is probed on 80, 443, 843 and 5938. That means four sequential processes with arguments
        /// like "-4 host 80", each waited on without a timeout.
        /// </summary>
        private string PingToRouter(string domainName, string ipVersion)
        {
            string rValue = null;
            List<int> portlist = new List<int>();
            if (domainName == "8.8.8.8" || domainName == "2001:4860:4860::8888")
            {
                portlist.Add(53);
            }
            else
            {
                int[] ports = { 80, 443, 843, 5938 };
                portlist.AddRange(ports);
            }

            foreach (int port in portlist)
            {
                Process process = new Process();

                process.StartInfo.FileName = tcping;
                process.StartInfo.Arguments = ipVersion + " " + domainName + " " + port;

                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                StreamReader sOut = process.StandardOutput;
                String output;
                while ((output = sOut.ReadLine()) != null)
                {
                    rValue += output + "\r\n";
                }
                process.WaitForExit();
                process.Dispose();
            }

            return rValue;
        }

        /// <summary>
        /// Queries WMI for adapter configurations with IP enabled and adds one NetworkAdapterData
        /// per result. The array properties are cast directly, so a missing gateway or subnet is
        /// passed on as null. An exception on any adapter (for example a null Description) ends the
        /// loop in the catch, keeping the adapters already added.
        /// </summary>
        private void CollectNetworkAdapter()
        {
            try
            {
                Logger.WriteInfo(string.Format("{0}: collect NetworkAdapter information", ToString()));
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                ManagementObjectCollection moc = mos.Get();
                foreach (var item in moc)
                {
                    String[] ipAdresses = (String[])item["IPAddress"];
                    String[] ipSubnet = (String[])item["IPSubnet"];
                    String[] ipGateway = (String[])item["DefaultIPGateway"];
                    String description = item["Description"].ToString();
                    String MACAddress = item["MACAddress"].ToString();

                    NetworkAdapterData data = new NetworkAdapterData(description, MACAddress, ipAdresses, ipSubnet, ipGateway);
                    m_adapterData.Add(data);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in collecting NetworkAdapter information({1})", ToString(), ex.ToString()));
            }
        }
        // Gets public ipv4 via webclient
        private void collectPublicIpv4Data()
        {
            Logger.WriteInfo(string.Format("{0}: getting public IPv4 adress", ToString()));
            try
            {
                m_WebClient = new WebClient();
                String adress = m_WebClient.DownloadString(m_serviceAdress);

                if (adress == null)
                {
                    Logger.WriteError(string.Format("{0}: Error requesting public ipV4Adress", ToString()));
                    return;
                }

                // The response is split on ": " and "</" with empty parts removed, and the fourth
                // part (index 3) is parsed as the address. A shorter response or unparsable text
                // throws, and the catch stores "-" as the public address instead.
                String[] separators = {": ", "</"};
                String[] adresses = adress.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                m_Ip = IPAddress.Parse(adresses[3]);

                // The result is kept in a static field of NetworkAdapterData, not in this
                // collector's model.
                NetworkAdapterData.m_pubIp = m_Ip.ToString();
            }
            catch (Exception ex)
            {
                NetworkAdapterData.m_pubIp = "-";
                Logger.WriteError(string.Format("{0}: Error requesting public ipAdress ({1})", ToString(), ex.ToString()));
            }
        }

        // Gets public ipv6 via webclient
        private void collectPublicIpv6Data()
        {
            Logger.WriteInfo(string.Format("{0}: getting public IPv6 adress", ToString()));
            try
            {
                m_WebClient = new WebClient();
                String adress = m_WebClient.DownloadString("http://ipv6.whatismyv6.com/");

                if (adress == null)
                {
                    Logger.WriteError(string.Format("{0}: Error requesting public ipV6Adress", ToString()));
                    return;
                }

                // Same approach as the IPv4 step with other separators: part 20 (index 19) must
                // parse as an address. If the response has fewer parts or that part is not an
                // address, the catch stores "-".
                String[] separators = { ">", "</font>" };
                String[] adresses = adress.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                m_Ip = IPAddress.Parse(adresses[19]);

                NetworkAdapterData.m_pubIpv6 = m_Ip.ToString();
            }
            catch (Exception ex)
            {
                NetworkAdapterData.m_pubIpv6 = "-";
                Logger.WriteError(string.Format("{0}: Error requesting public ipAdress ({1})", ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Runs route print and appends its output to the route table file; unlike the ipconfig
        /// file, it is opened in append mode.
        /// </summary>
        private void collectRoutingTable()
        {
            try
            {
                Logger.WriteInfo(string.Format("{0}: collect route table information", ToString()));
                Process process = new Process();
                process.StartInfo.FileName = "route.exe";
                process.StartInfo.Arguments = "print";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();


                StreamReader sOut = process.StandardOutput;


                using (TextWriter writeRoutingTable = new StreamWriter(m_routeTablePath, true))
                {
                    String output;
                    while ((output = sOut.ReadLine()) != null)
                    {
                        writeRoutingTable.WriteLine(output);
                    }

                    //Wait until process ends
                    process.WaitForExit(PROCESS_EXIT_TIMEOUT);

                    if (!process.HasExited)
                    {
                        Logger.WriteError(
                            string.Format(
                                "{0}: collectRoutingTable :: Process did not exit on time, was killed forcefully",
                                ToString()));

                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in collecting route table information ({1})", ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Copies the system hosts file with overwrite enabled. If the source does not exist,
        /// nothing is written and no error is logged, yet the model still names the destination
        /// path.
        /// </summary>
        private void collectHostsFile()
        {
            Logger.WriteInfo(string.Format("{0}: collect hosts file", ToString()));

            if (File.Exists(m_hostFilePathWindows))
            {
                try
                {
                    File.Copy(m_hostFilePathWindows, m_hostsFilePath, true);
                    Logger.WriteInfo(string.Format("{0}: Collected hosts file from {1}", ToString(), m_hostFilePathWindows));
                }
                catch(Exception ex)
                {
                    Logger.WriteError(string.Format("{0}: Error collecting hosts file ({1})", ToString(), ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Appends one block per address to the shared nslookup file: a header naming the address,
        /// a blank line, the tool output and a dashed separator. It is called once per name in
        /// turn, so the blocks appear in array order.
        /// </summary>
        private void collectNslookupData(string adress)
        {
            try
            {
                Logger.WriteInfo(string.Format("{0}: collect nslookup.exe information from " + adress, ToString()));
                Process process = new Process();
                process.StartInfo.FileName = "nslookup.exe";
                process.StartInfo.Arguments = adress;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();


                StreamReader sOut = process.StandardOutput;

                using (TextWriter writeNslookup = new StreamWriter(m_nslookupPath, true))
                {
                    writeNslookup.WriteLine("nslookup information for: " + adress);
                    writeNslookup.WriteLine();

                    String output;
                    while ((output = sOut.ReadLine()) != null)
                    {
                        writeNslookup.WriteLine(output);
                    }

                    //Wait until process ends
                    process.WaitForExit(PROCESS_EXIT_TIMEOUT);

                    if (!process.HasExited)
                    {
                        Logger.WriteError(
                            string.Format(
                                "{0}: collectNslookupData :: Process did not exit on time, was killed forcefully",
                                ToString()));

                        process.Kill();
                    }

                    writeNslookup.WriteLine("--------------------------------------------------------------------------");
                    writeNslookup.WriteLine();
                }
                process.Dispose();
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in collecting nslookup information ({1})", ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Sets m_ecnState from the first netsh output line that matches "ECN...:". For example, a
        /// line "ECN Capability : disabled" matches, lacks "enabled", contains "disabled", so it
        /// sets false and stops reading. A match with neither word stops the scan and leaves null,
        /// as do OS versions below 6 and any exception.
        /// </summary>
        private void checkEcnStatus()
        {
            try
            {
                // only check if we are running on Vista or above ( thus have netsh 
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    Logger.WriteInfo(string.Format("{0}: checking for ECN status information", ToString()));

                    Process netSh = new Process();
                    String args = "interface tcp show global";
                    ProcessStartInfo startInfo = new ProcessStartInfo("netsh", args);
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    netSh.StartInfo = startInfo;
                    netSh.Start();
                    // Disposing the reader at the end of the using block also covers the early
                    // breaks once the ECN line is handled.
                    using (StreamReader sOut = netSh.StandardOutput)
                    {
                        String output;
                        while ((output = sOut.ReadLine()) != null)
                        {
                            // search for the line containing the ECN value
                            if (Regex.IsMatch(output, "ECN(.*?):"))
                            {
                                // if enabled, set true
                                if (output.Contains("enabled"))
                                {
                                    m_ecnState = true;
                                    break;
                                }
                                // if not enabled, let's check if disabled and set false. 
                                // don't expect any other value. just writing an if here to be 
                                // sure, we don't accidently add garbage as setting might change...
                                else if (output.Contains("disabled"))
                                {
                                    m_ecnState = false;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.WriteError(string.Format("{0}: Not possible on this OS as it's running an OS version below Vista / Server 2008", ToString()));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in checking for ECN status ({1})", ToString(), ex.ToString()));
            }
        }
    }
}
