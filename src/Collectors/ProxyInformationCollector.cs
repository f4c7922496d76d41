/*
 * Gathers a machine's proxy setup for a support report: the current user's Windows Internet
 * Settings, the proxy prefs of a browser profile found through profiles.ini, any WPAD script
 * reachable over HTTP, and TCP reachability tests over IPv4 and IPv6. StartCollecting runs these
 * four steps in that order inside one try block, so an exception that escapes a step skips the
 * steps after it and is only logged. The steps share state through fields. Parsed settings go into
 * proxyDataHelper under one label per source, and the WPAD copy's path goes into wpadPath. The
 * reachability reports go to two files in the folder given to the constructor. GetCollectedData
 * wraps these fields into the model, so it is meant to run after StartCollecting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using SupportCollector.CollectorReturnModels;
using System.IO;
using Microsoft.Win32;
using SupportCollector.DataHelper;
using System.Net.Sockets;


namespace SupportCollector.Collectors
{
    class ProxyInformationCollector : Collector
    {
        /// <summary>
        /// Paths of the two reachability reports written by errorDetectionProxy. GetCollectedData
        /// passes them to the model whether or not the files were written.
        /// </summary>
        string m_proxyErrorDetectionIPv4Path;
        string m_proxyErrorDetectionIPv6Path;
        string m_proxyErrorDetectionNameIPv4 = "proxyErrorDetectionIPv4.txt";
        string m_proxyErrorDetectionNameIPv6 = "proxyErrorDetectionIPv6.txt";
        /// <summary>
        /// Parsed settings keyed by source label. Add throws on a repeated key, so a second
        /// StartCollecting run on the same instance would fail at its first step and skip the rest.
        /// </summary>
        Dictionary<String, ProxyInformationData> proxyDataHelper = new Dictionary<String, ProxyInformationData>();
        /// <summary>
        /// Folder for the WPAD copy, taken from Controller.m_tempPathData rather than from
        /// p_tmpFilePath, so it can differ from the folder of the reachability reports.
        /// </summary>
        readonly string m_filePath;
        static readonly string m_fileName = "wpad.txt";
        /// <summary>
        /// Stays null unless at least one WPAD URL returned content.
        /// </summary>
        private string wpadPath;

        public ProxyInformationCollector(string p_tmpFilePath)
        {
            Logger.WriteInfo( "########## " + this.ToString() + " ##########");
            m_filePath = Controller.m_tempPathData;
            m_proxyErrorDetectionIPv4Path = Path.Combine(p_tmpFilePath, m_proxyErrorDetectionNameIPv4);
            m_proxyErrorDetectionIPv6Path = Path.Combine(p_tmpFilePath, m_proxyErrorDetectionNameIPv6);
        }

        public override void StartCollecting()
        {
            try
            {
                Logger.WriteInfo( this.ToString() + ": Start collecting");

                Logger.WriteInfo( this.ToString() + ": Collecting Internet Explorer proxy data");
                GetIEProxy();
                Logger.WriteInfo( this.ToString() + ": Collecting Mozilla Firefox proxy data");
                GetFirefoxProxy();
                Logger.WriteInfo( this.ToString() + ": Fetching WPAD information");
                GetWpad();
                Logger.WriteInfo( this.ToString() + ": Checking Proxy configuration");
                errorDetectionProxy();

                Logger.WriteInfo( this.ToString() + ": End collecting");
            }
            catch (Exception ex)
            {
                Logger.WriteError( this.ToString() + ": Error collecting FenneTo data " + ex.ToString());
            }
        }

        public override CollectorModel GetCollectedData()
        {
            return new ProxyInformationCollectorModel(proxyDataHelper, wpadPath,m_proxyErrorDetectionIPv4Path,m_proxyErrorDetectionIPv6Path);
        }
        /// <summary>
        /// Reports the model type this collector produces, not the collector's own runtime type.
        /// </summary>
        public override Type GetType()
        {
            return typeof(ProxyInformationCollectorModel);
        }

        public override String ToString()
        {
            return "ProxyInformationCollector";
        }

        /// <summary>
        /// Tries four WPAD locations, from most to least specific: host plus domain, domain alone,
        /// bare "wpad", then a fixed public name. It does not stop at the first hit; lines from
        /// every URL that answers are appended to one list, so the saved file can hold several
        /// scripts in a row. Web and URI-format errors are logged as warnings per URL, while any
        /// other exception leaves the method and ends StartCollecting.
        /// </summary>
        private void GetWpad()
        {
            var fetchedWpad = new List<string>();

            var dName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var host = Dns.GetHostName();
            var urlConstants = new String[] {
                "http://wpad." + host + "." + dName + "/wpad.dat",
                "http://wpad." + dName + "/wpad.dat",
                "http://wpad/wpad.dat",
                "http://wpad.com/wpad.dat"};

            for (int i = 0; i < urlConstants.Length; i++)
            {
                try
                {
                    HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(urlConstants[i]);
                    // Milliseconds allowed per URL for obtaining the response.
                    webrequest.Timeout = 5000;

                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                    using (StreamReader streamread = new StreamReader(webresponse.GetResponseStream()))
                    {
                        string line;
                        while ((line = streamread.ReadLine()) != null)
                        {
                            fetchedWpad.Add(line);
                        }
                    }
                }
                catch (WebException e)
                {
                    // GetResponse also throws WebException for HTTP error statuses, so only a
                    // timeout gets its own message and every other failure is logged as no result.
                    if (e.Status.Equals(WebExceptionStatus.Timeout))
                    {
                        Logger.WriteWarn(this.ToString() + ": Timeout for " + urlConstants[i] + ".");
                    }
                    else
                    {
                        Logger.WriteWarn(this.ToString() + ": No result for " + urlConstants[i] + ".");
                    }
                }
                catch (UriFormatException)
                {
                    Logger.WriteWarn(this.ToString() + ": No result for " + urlConstants[i] + ".");
                }
            }
            // The file is written, and wpadPath set, only when some content arrived; with nothing
            // fetched no file is created.
            if (fetchedWpad.Count > 0)
            {
                wpadPath = m_filePath + "\\" + m_fileName;
                TextFileCreator textcreater = new TextFileCreator();
                textcreater.CreateFile(m_filePath, m_fileName, fetchedWpad);
            }


        }

        /// <summary>
        /// Reads the current user's Internet Settings key and, on normal completion, adds one entry
        /// under the Windows label. That entry is either the disabled default (no servers, empty
        /// bypass list) or the parsed ProxyOverride bypass list and ProxyServer servers.
        /// </summary>
        private void GetIEProxy()
        {
            var ie_proxy_data = new ProxyInformationData();
            var ie_proxy_Dictionary = new Dictionary<String, String>();
            var proxyFreeEntries = new List<String>();

            //Check if proxy is enabled
            var ie_key_name = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            var ie_key = Registry.CurrentUser.OpenSubKey(ie_key_name);
            // A missing key or ProxyEnable value, or any value other than 1, is reported as proxy
            // disabled.
            if (ie_key == null || !Equals(ie_key.GetValue("ProxyEnable"), 1))
            {
                ie_proxy_data.setSocksVersion(4);
                ie_proxy_data.setProxyDictionary(ie_proxy_Dictionary);
                ie_proxy_data.setProxyFreeURL(proxyFreeEntries);
                proxyDataHelper.Add("Windows proxy settings (IE/Edge)", ie_proxy_data);
                return;
            }

            Logger.WriteWarn(this.ToString() + ":: Proxy enabled");
            var proxySetting = "";
            ie_proxy_data.setProxyActivated(true);

            // ProxyOverride is a semicolon list: "*.corp;10.*;<local>" gives bypass entries
            // "*.corp" and "10.*" and sets the local-address flag. Empty parts, as in "a;;b", are
            // kept as empty entries.
            var pValue = ie_key.GetValue("ProxyOverride");
            if (pValue != null)
            {
                Logger.WriteWarn(this.ToString() + ":: Proxy Override");
                proxySetting = pValue.ToString();
                var split = proxySetting.Split(new[] { ';' });

                for (int i = 0; i < split.Length; i++)
                {
                    if (split[i].Equals("<local>"))
                    {
                        ie_proxy_data.setLocalAdressProxy(true);
                    }
                    else
                    {
                        proxyFreeEntries.Add(split[i]);
                    }
                }
            }

            pValue = ie_key.GetValue("ProxyServer");
            if (pValue != null)
            {
                Logger.WriteWarn(this.ToString() + ":: Proxy server");
                proxySetting = pValue.ToString();

                //Check if proxy is the same for all protocols
                if (!proxySetting.Contains("="))
                {
                    Logger.WriteWarn(this.ToString() + ":: Proxy does not contain =");
                    ie_proxy_data.setHttpGlobal(true);
                    // A value without "=", such as "proxy:8080", is one server for every protocol
                    // and is stored as the single "Global Proxy" entry.
                    ie_proxy_Dictionary.Add("Global Proxy", proxySetting);
                }
                else
                {
                    //Loop trough all proxies
                    var split = proxySetting.Split(new[] { ';' });
                    // For example, "http=p1:80;https=p2:443;socks=s:1080" gives HTTP "p1:80",
                    // HTTPS "p2:443" and SOCKS "s:1080". The "https" test comes before "http"
                    // because every https entry also starts with "http".
                    for (int i = 0; i < split.Length; i++)
                    {
                        String protocol = null;
                        if (split[i].StartsWith("https"))
                        {
                            protocol = "HTTPS";
                        }
                        else if (split[i].StartsWith("http"))
                        {
                            protocol = "HTTP";
                        }
                        else if (split[i].StartsWith("ftp"))
                        {
                            protocol = "FTP";
                        }
                        else if (split[i].StartsWith("socks"))
                        {
                            protocol = "SOCKS";
                        }
                        // An entry with no recognised prefix or without "=", such as the empty
                        // entry after a trailing semicolon, is skipped.
                        if (protocol != null && split[i].Contains("="))
                        {
                            // Index 1 is the text between the first and second "=". A repeated
                            // protocol, such as two http entries, makes Add throw, and the
                            // exception ends StartCollecting.
                            ie_proxy_Dictionary.Add(protocol, split[i].Split(new[] { '=' })[1]);
                        }
                    }
                }
            }

            // Both branches tag the Windows entry as SOCKS version 4, independent of the registry
            // values.
            ie_proxy_data.setSocksVersion(4);
            ie_proxy_data.setProxyDictionary(ie_proxy_Dictionary);
            ie_proxy_data.setProxyFreeURL(proxyFreeEntries);
            proxyDataHelper.Add("Windows proxy settings (IE/Edge)", ie_proxy_data);
        }

        /// <summary>
        /// Parses prefs.js of the chosen profile in two passes. The first pass reads flags and
        /// single values line by line and keeps every line; ScanFileForFireFoxProxies then pulls
        /// manual server entries from the kept lines. With no profile found it returns without
        /// adding an entry, so the dictionary then lacks the browser label.
        /// </summary>
        private void GetFirefoxProxy()
        {
            var firefox_proxy_data = new ProxyInformationData();
            var firefox_proxy_Dictionary = new Dictionary<String, String>();
            var firefox_proxy_Dictionary_proxyFreeEntries = new List<String>();
            var firefox_prefjs = new List<String>();

            // -1 means no network.proxy.type line was seen; it falls to the default case below and
            // is reported as using the system proxy.
            var proxyType = -1;
            // Starts at 5. Any socks_version line sets it to 4, whatever value that line holds.
            var socksVersion = 5;
            var autoConfigUrl = "No URL registered";

            var firefoxProfilePath = GetFireFoxProfilePath();

            if (String.IsNullOrEmpty(firefoxProfilePath))
                return;

            //Read pref.js file
            using (var sr = new StreamReader(Path.Combine(firefoxProfilePath, "prefs.js")))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("user_pref(\"network.proxy.type\""))
                    {
                        // Takes the first run of digits in the line, e.g.
                        // user_pref("network.proxy.type", 2); gives 2.
                        proxyType = int.Parse(Regex.Match(line, @"\d+").Value);
                    }
                    else if (line.Contains("network.proxy.backup"))
                    {
                        // The backup pref's presence alone marks the settings as one server for
                        // all protocols; its value is not read. The remote-DNS and SOCKS-version
                        // prefs below are also judged by presence only.
                        firefox_proxy_data.setHttpGlobal(true);
                    }
                    else if (line.Contains("network.proxy.socks_remote_dns"))
                    {
                        firefox_proxy_data.setRemoteDNS(true);
                    }
                    else if (line.Contains("network.proxy.socks_version"))
                    {
                        socksVersion = 4;
                    }
                    else if (line.Contains("network.proxy.autoconfig_url"))
                    {
                        autoConfigUrl = line.Substring(0, line.Length - 3).Remove(0, "user_pref(\"network.proxy.autoconfig_url\", \"".Length);
                    }
                    else if (line.Contains("network.proxy.no_proxies_on"))
                    {
                        // The value is split on "," without trimming, so later entries keep a
                        // leading space. "localhost, <local>" becomes "localhost" and " <local>",
                        // which is why " <local>" is matched with its space; a "<local>" at the
                        // very start stays in the list.
                        firefox_proxy_Dictionary_proxyFreeEntries = new List<string>(line.Substring(0, line.Length-3).Remove(0, "user_pref(\"network.proxy.no_proxies_on\", \"".Length).Split(new[] { ',' }));

                        if (firefox_proxy_Dictionary_proxyFreeEntries.Contains(" <local>"))
                        {
                            firefox_proxy_Dictionary_proxyFreeEntries.Remove(" <local>");
                            firefox_proxy_data.setLocalAdressProxy(true);
                        }
                    }
                    // Every line, matched or not, is kept for the second pass.
                    firefox_prefjs.Add(line);
                }
            }

          /*
            1: manual proxy configuration
            2: proxy autoconfiguration
            4: Automatic detekt proxy
            */
            switch (proxyType)
            {
                // Manual configuration takes its servers from the second pass, and the bypass list
                // is recorded only in this case. For per-protocol servers with SOCKS version 4,
                // remote DNS is cleared with null instead of being left as read.
                case 1:
                    ScanFileForFireFoxProxies(firefox_proxy_data.gethttpGlobal(), firefox_prefjs, firefox_proxy_Dictionary, socksVersion, firefox_proxy_data);
                    if (!firefox_proxy_data.gethttpGlobal() && socksVersion == 4)
                    {
                        firefox_proxy_data.setRemoteDNS(null);
                    }
                    firefox_proxy_data.setProxyActivated(true);
                    firefox_proxy_data.setProxyFreeURL(firefox_proxy_Dictionary_proxyFreeEntries);
                    break;
                case 2:
                    firefox_proxy_data.setProxyActivated(true);
                    firefox_proxy_data.setAutoConfigURL(autoConfigUrl);
                    break;
                case 4:
                    firefox_proxy_data.setProxyActivated(true);
                    // Automatic detection records a placeholder entry instead of servers.
                    firefox_proxy_Dictionary.Add("Automatic", "Automatic proxy detection");
                    break;
                case 0:
                    //no proxy configuration necessary, direct connection to internet
                    break;
                default:
                    // Any other value, including -1 for a missing type pref, is reported as using
                    // the system proxy.
                    firefox_proxy_data.setProxyActivated(true);
                    firefox_proxy_Dictionary.Add("System", "Use system proxy");
                    break;
            }

            firefox_proxy_data.setProxyDictionary(firefox_proxy_Dictionary);
            proxyDataHelper.Add("Mozilla Firefox", firefox_proxy_data);
        }

        private void ScanFileForFireFoxProxies(bool httpGlobal, List<String> prefjsContent, Dictionary<String, String> proxyData, int socksVersion, ProxyInformationData fireFoxData)
        {
            try
            {
                for (int i = 0; i < prefjsContent.Count; i++)
                {
                    var line = prefjsContent[i];
                    String protocol = null;

                    if (line.StartsWith("user_pref(\"network.proxy.http\", \""))
                    {
                        protocol = "HTTP";
                    }
                    else if (line.StartsWith("user_pref(\"network.proxy.ssl\", \""))
                    {
                        protocol = "SSL";
                    }
                    else if (line.StartsWith("user_pref(\"network.proxy.ftp\", \""))
                    {
                        protocol = "FTP";
                    }
                    else if (line.StartsWith("user_pref(\"network.proxy.socks\", \""))
                    {
                        protocol = "SOCKS";
                        fireFoxData.setSocksVersion(socksVersion);
                    }

                    if (protocol != null)
                    {
                        var openBracket = line.IndexOf("(");
                        var closeBracket = line.IndexOf(")");

                        var noChars = closeBracket - openBracket - 1;

                        // Takes the text inside the first parentheses, keeps its second comma
                        // field, strips the quotes and trims it; a host containing "," or ")" is
                        // cut at that character.
                        var proxy = line.Substring(openBracket + 1, noChars).Split(new[] { ',' })[1].Replace("\"", "").Trim();
                        var port = Regex.Match(prefjsContent[i+1], @"\d+").Value;

                        // When one server serves all protocols, the first host pref found replaces
                        // anything stored as the single "Global" entry, and the scan stops.
                        if (httpGlobal)
                        {
                            proxyData.Clear();
                            proxyData.Add("Global", proxy + ", port " + port);
                            break;
                        }
                        proxyData.Add(protocol, proxy + ", port " + port);
                        protocol = null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Exception reading firefox pref.js ({1})",this.ToString(), e.ToString()));
            }
        }

        /// <summary>
        /// Finds the profile folder through profiles.ini in the roaming application data folder. It
        /// returns null when that folder or file is missing or no Path line exists. Preference
        /// order: a profile marked by a line starting with "default", returned at once; then the
        /// Path after a Name=default line; then the first Path line in the file.
        /// </summary>
        private String GetFireFoxProfilePath()
        {
            Logger.WriteInfo(this.ToString() + ": Get Path for FireFox default profile");
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(appDataDir, "Mozilla\\Firefox");
            var profilePath = Path.Combine(path, "profiles.ini");

            var defaultPath = "";
            var otherPath = "";
            var matchName = false;
            var matchPath = false;

            if (!Directory.Exists(path) || !File.Exists(profilePath))
                return null;

            // Read profiles.ini
            using (var sr = new StreamReader(profilePath))
            {
                // The first line is read ahead so that currentName always holds the line before
                // the one being examined.
                var currentName = sr.ReadLine();
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!matchPath && line.ToLowerInvariant().Trim().StartsWith("path"))
                    {
                        matchPath = true;
                        //save other path
                        otherPath = Path.Combine(path, line.Split(new[] {'='})[1].Replace('/', '\\'));
                    }

                    //valid for windows >= Vista
                    if (line.ToLowerInvariant().Trim().StartsWith("default"))
                    {
                        Logger.WriteInfo(this.ToString() + ": Found Firefox profile marked as Default");
                        // Uses the text after "=" of the previous line, the profile's path; right
                        // after a section header, as in an install section, this line holds the path.
                        return Path.Combine(path, (currentName.Contains("=") ? currentName : line).Split(new[] { '=' })[1].Replace('/', '\\')) ;
                    }
                    
                    //Valid for windows < Vista
                    if (line.ToLowerInvariant().Replace(" ", "").Contains("name=default"))
                    {
                        matchName = true;
                    }
                    else if (matchName && line.ToLowerInvariant().Trim().StartsWith("path"))
                    {
                        defaultPath = Path.Combine(path, line.Split(new[] {'='})[1].Replace('/', '\\'));
                        matchName = false;
                    }

                    currentName = line;
                }
            }

            if (defaultPath.Length == 0)
            {
                Logger.WriteInfo(this.ToString() + ": No Firefox default profile found");

                if (otherPath.Length == 0)
                {
                    Logger.WriteError(this.ToString() + ": No Firefox profile found");
                    return null;
                }
                Logger.WriteInfo(this.ToString() + ": No Firefox profile named default found. Using first found profile instead");
                return otherPath;
            }
            Logger.WriteInfo(this.ToString() + ": No Firefox profile marked as default found. Using profile named default instead");
            return defaultPath;
        }

        /// <summary>
        /// Writes two reports, one per address family. For each of four fixed host names, a report
        /// shows whether a TCP connection on port 80 succeeded and which addresses the name
        /// resolves to. StreamWriter replaces existing files. The helpers catch their own
        /// exceptions, so a failing host only adds error text, but an exception while opening a
        /// report file leaves this method.
        /// </summary>
        private void errorDetectionProxy()
        {
            Logger.WriteInfo(this.ToString() + ": Start Proxy error detection");

            String[] ipv4DomainNames = { "www.whatismyv6.com","server1.support.example", "server2.support.example", "ipv4test.support.example" };
            String[] ipv6DomainNames = { "www.whatismyv6.com","server1.support.example", "www.ipv6.whatismyv6.com", "ipv6test.support.example" };

            using (TextWriter tw = new StreamWriter(m_proxyErrorDetectionIPv4Path))
            {
                foreach (String domainName in ipv4DomainNames)
                    tw.WriteLine(connecToIpV4(domainName));
            }

            using (TextWriter tw = new StreamWriter(m_proxyErrorDetectionIPv6Path))
            {
                foreach (String domainName in ipv6DomainNames)
                    tw.WriteLine(connecToIpV6(domainName));
            }
            Logger.WriteInfo(this.ToString() + ": Proxy error detection finished");
        }

        /// <summary>
        /// Connects with an IPv4-only socket and closes it straight after connecting. Addresses are
        /// looked up afterwards with Dns.GetHostEntry, which lists every family, and appear only
        /// when the connection succeeded. The returned text always ends in "\r\n", and WriteLine
        /// adds one more, leaving a blank line between hosts.
        /// </summary>
        private String connecToIpV4(String domainName)
        {
            String output = "";
            try
            {
                Logger.WriteInfo(this.ToString() + " Connect to: " + domainName);
                output += " Connect with IPV4 to " + domainName + "\r\n";
                using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Connect to host over port 80
                    sock.Connect(domainName, 80);
                }

                output += " Succesfully connected\r\n";

                IPHostEntry hostEntry = Dns.GetHostEntry(domainName);
                foreach (IPAddress address in hostEntry.AddressList)
                {
                    Logger.WriteInfo(this.ToString() + " IP: " + address);
                    output += " IP: " + address + "\r\n";
                }

            }
            //Exceptions can be thrown for reasons like host not found, host not answering etc.
            catch (Exception e)
            {
                output += "Error connecting to " + domainName + " : " + e.ToString() + "\r\n";
                Logger.WriteError(String.Format("{0}: Exception in error detection ({1})", this.ToString(), e.ToString()));
            }

            return output;
        }

        /// <summary>
        /// Works like connecToIpV4 but with an IPv6 socket. Any failure to create or connect the
        /// socket becomes error text for that host.
        /// </summary>
        private String connecToIpV6(String domainName)
        {
            String output = "";
            try
            {
                Logger.WriteInfo(this.ToString() +" Connect to: "+ domainName);
                output += " Connect with IPV6 to: " + domainName + "\r\n";
                using (Socket sock = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Connect to host over port 80
                    sock.Connect(domainName, 80);
                }
                output += " Succesfully connected\r\n";
                IPHostEntry hostEntry = Dns.GetHostEntry(domainName);
                foreach (IPAddress address in hostEntry.AddressList)
                {
                    Logger.WriteInfo(this.ToString()+ " IP: "+ address);
                    output += " IP: " + address + "\r\n";
                }

            }
            //Exceptions can be thrown for reasons like host not found, host not answering etc.
            catch (Exception e)
            {
                output += "Error connecting to " + domainName + " : " + e.ToString()+ "\r\n";
                Logger.WriteError(String.Format("{0}: Exception in error detection ({1})", this.ToString(), e.ToString()));
            }

            return output;
        }
    }
}
