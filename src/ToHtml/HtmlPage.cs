/*
 * Builds a single HTML report from the collector models in one pass over the list. Each model's
 * runtime type picks a section writer, and every writer appends to one StringBuilder that
 * TransformText creates on each call. All writers use the same few helpers: Encode turns text into
 * safe HTML or "-", Link and Links turn file paths into anchors, and AddRow puts a label and ready
 * HTML into a table row. A model whose type matches no branch adds nothing. Link reads
 * Controller.m_tempPath, which must be set before rendering if files are to get relative links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;

namespace SupportCollector.ToHtml
{
    /// <summary>
    /// Renders the collected models into one HTML page: the logo, then one section per model in
    /// run order. Text from the PC is HTML-encoded, missing values show as "-", and collected
    /// files are linked relative to the page.
    /// </summary>
    public class HtmlPage
    {
        /// <summary>
        /// The caller's list itself is kept, so models added to it before TransformText runs still
        /// appear on the page.
        /// </summary>
        private List<CollectorModel> m_models;
        /// <summary>
        /// Set by TransformText. The Add methods use it, so they work only during a TransformText
        /// call.
        /// </summary>
        private StringBuilder m_html;

        public HtmlPage(List<CollectorModel> p_models)
        {
            m_models = p_models;
        }

        /// <summary>
        /// Returns the whole page as text.
        /// </summary>
        public string TransformText()
        {
            m_html = new StringBuilder();
            m_html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>SupportCollector</title>\n");
            m_html.Append("<style>body{font-family:sans-serif;font-size:13px}table{border-collapse:collapse;margin-bottom:8px}"
                + "th,td{border:1px solid #ccc;padding:2px 6px;text-align:left;vertical-align:top}.mark{background:#fdd}</style>\n");
            // The logo is referenced by its bare name, so the image has to lie in the same folder
            // as the page.
            m_html.Append("</head>\n<body>\n<img src=\"SupportCollector_Logo.png\" alt=\"SupportCollector\">\n");

            foreach (CollectorModel model in m_models)
            {
                // The Blizz test must come first because BlizzCollectorModel derives from
                // FenneToCollectorModel. In the other order, every Blizz model would be titled
                // FenneTo.
                if (model is BlizzCollectorModel)
                {
                    AddProducts("Blizz", (FenneToCollectorModel)model);
                }
                else if (model is FenneToCollectorModel)
                {
                    AddProducts("FenneTo", (FenneToCollectorModel)model);
                }
                else if (model is ITbrainMonitoringV1CollectorModel)
                {
                    AddSection("ITbrain Monitoring V1");
                    m_html.Append("<table>\n");
                    AddRow("Files", Links(((ITbrainMonitoringV1CollectorModel)model).m_tmpLogfiles));
                    m_html.Append("</table>\n");
                }
                else if (model is ITbrainMonitoringV2CollectorModel)
                {
                    AddSection("ITbrain Monitoring V2");
                    Dictionary<string, FenneToData> programs = ((ITbrainMonitoringV2CollectorModel)model).m_itBrainPrograms;
                    // When the dictionary is null, the section heading is still written, but no
                    // program follows it.
                    if (programs != null)
                    {
                        foreach (KeyValuePair<string, FenneToData> program in programs)
                        {
                            AddProgram(program.Key + " " + program.Value.m_version, program.Value);
                        }
                    }
                }
                else if (model is ITbrainBackupCollectorModel)
                {
                    AddITbrainData("ITbrain Backup", ((ITbrainBackupCollectorModel)model).m_collectedData);
                }
                else if (model is ITbrainAntiMalwareCollectorModel)
                {
                    AddITbrainData("ITbrain AntiMalware", ((ITbrainAntiMalwareCollectorModel)model).m_collectedData);
                }
                else if (model is MsInfo32CollectorModel)
                {
                    AddSection("MsInfo32");
                    m_html.Append("<table>\n");
                    AddRow("MsInfo32 file", Link(((MsInfo32CollectorModel)model).m_tmpFilePathNFO));
                    m_html.Append("</table>\n");
                }
                else if (model is SystemInformationCollectorModel)
                {
                    AddSystemInformation((SystemInformationCollectorModel)model);
                }
                else if (model is NetworkCollectorModel)
                {
                    AddNetwork((NetworkCollectorModel)model);
                }
                else if (model is ProxyInformationCollectorModel)
                {
                    AddProxy((ProxyInformationCollectorModel)model);
                }
                else if (model is SoftwareCollectorModel)
                {
                    AddSection("Installed software");
                    // Both tables are written even when a list is null; AddSoftware then leaves
                    // the table with only its header.
                    AddSoftware("32-bit", ((SoftwareCollectorModel)model).m_installedPrograms32);
                    AddSoftware("64-bit", ((SoftwareCollectorModel)model).m_installedPrograms64);
                }
                else if (model is SysInternalsAutoRunCollectorModel)
                {
                    AddSection("Autoruns");
                    m_html.Append("<table>\n");
                    AddRow("Autoruns file", Link(((SysInternalsAutoRunCollectorModel)model).m_autorunsPath));
                    m_html.Append("</table>\n");
                }
            }

            m_html.Append("</body>\n</html>\n");
            return m_html.ToString();
        }

        /// <summary>
        /// A product: each program and version, the AppData logs, the API test results and the
        /// Outlook add-ins.
        /// </summary>
        private void AddProducts(string p_title, FenneToCollectorModel p_model)
        {
            AddSection(p_title);
            if (p_model.m_tvPrograms != null)
            {
                // Each program and version gets its own subsection, titled by name and version
                // key; for example, program "Host" with version "15" becomes "Host 15".
                foreach (KeyValuePair<string, Dictionary<string, FenneToData>> program in p_model.m_tvPrograms)
                {
                    foreach (KeyValuePair<string, FenneToData> version in program.Value)
                    {
                        AddProgram(program.Key + " " + version.Key, version.Value);
                    }
                }
            }
            m_html.Append("<table>\n");
            // These logs belong to the product as a whole, unlike the per-version AppData logs in
            // AddProgram.
            AddRow("AppData logs (all)", Links(p_model.m_appDataLogs));
            m_html.Append("</table>\n<h3>API test</h3>\n<table>\n");
            // A null or empty result list still gives the table one row, "Result: -", so the API
            // test heading is never left empty.
            if (p_model.m_apiResults == null || p_model.m_apiResults.Count == 0)
            {
                AddRow("Result", "-");
            }
            else
            {
                foreach (KeyValuePair<string, string> result in p_model.m_apiResults)
                {
                    // The test name is encoded by AddRow, and the outcome is encoded here because
                    // AddRow inserts its value as it stands.
                    AddRow(result.Key, Encode(result.Value));
                }
            }
            m_html.Append("</table>\n");

            OutlookAddInCollectorModel addIns = p_model.m_outlookAddInCollectorModel;
            // A Blizz model always carries null here, so its section ends after the API test.
            if (addIns == null)
            {
                return;
            }
            m_html.Append("<h3>Outlook add-ins</h3>\n");
            // These flags come from the collector; the page does no counting of its own.
            if (addIns.m_markFenneTo)
            {
                m_html.Append("<p class=\"mark\">Warning: more than one FenneTo Outlook add-in was found.</p>\n");
            }
            if (addIns.m_markBlizz)
            {
                m_html.Append("<p class=\"mark\">Warning: more than one Blizz Outlook add-in was found.</p>\n");
            }
            m_html.Append("<table>\n<tr><th>Name</th><th>Friendly name</th><th>Description</th><th>Status</th></tr>\n");
            if (addIns.m_addIns != null)
            {
                foreach (AddIn addIn in addIns.m_addIns.Values)
                {
                    // Every FenneTo or Blizz add-in row is highlighted, whether or not the
                    // warnings above were shown.
                    m_html.AppendFormat("<tr{0}><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>\n",
                        (addIn.IsFenneTo || addIn.IsBlizz) ? " class=\"mark\"" : "",
                        Encode(addIn.Name), Encode(addIn.FriendlyName), Encode(addIn.Description), Encode(addIn.Status));
                }
            }
            m_html.Append("</table>\n");
        }

        /// <summary>
        /// One program version: each entry of its important data, in its order, and its files.
        /// </summary>
        private void AddProgram(string p_title, FenneToData p_data)
        {
            m_html.AppendFormat("<h3>{0}</h3>\n<table>\n", Encode(p_title));
            // Entries are written in the collection's own enumeration order; a null collection
            // adds no rows.
            if (p_data.importantData != null)
            {
                foreach (KeyValuePair<string, string> entry in p_data.importantData)
                {
                    AddRow(entry.Key, Encode(entry.Value));
                }
            }
            AddRow("Reg files", Links(p_data.regFiles));
            AddRow("Log files", Links(p_data.logFiles));
            AddRow("Install logs", Links(p_data.installLogs));
            AddRow("AppData logs", Links(p_data.logFilesInAppdata));
            // The four router-connection paths are merged into one row. Links drops the null and
            // empty ones and shows "-" when none is left.
            AddRow("Last router connections", Links(new List<string> { p_data.m_LastRouterConnections, p_data.m_LastRouterConnectionsInAppData,
                p_data.m_LastRouterConnectionsKeepAlive, p_data.m_LastRouterConnectionsInKeepAliveAppData }));
            m_html.Append("</table>\n");
        }

        private void AddITbrainData(string p_title, DataHelper.TypeHelper.CollectedData p_data)
        {
            AddSection(p_title);
            // Null collected data stands for a product that is not installed, and it is reported
            // as such, not as empty.
            if (p_data == null)
            {
                m_html.Append("<p>not installed</p>\n");
                return;
            }
            List<string> files = new List<string>();
            if (p_data.files != null)
            {
                // Only the copied paths are kept, because Links needs plain strings.
                foreach (DataHelper.TypeHelper.CollectableFile file in p_data.files)
                {
                    files.Add(file.path);
                }
            }
            m_html.Append("<table>\n");
            AddRow("Files", Links(files));
            // FileCollectorHelper starts registryFile as "", which Link shows as "-".
            AddRow("Reg file", Link(p_data.registryFile));
            m_html.Append("</table>\n");
        }

        private void AddSystemInformation(SystemInformationCollectorModel p_model)
        {
            AddSection("System information");
            m_html.Append("<table>\n");
            if (p_model.m_OSInformations != null)
            {
                foreach (KeyValuePair<string, string> info in p_model.m_OSInformations)
                {
                    AddRow(info.Key, Encode(info.Value));
                }
            }
            AddRow("Hotfixes", Link(p_model.m_hotfixDumpPath));
            m_html.Append("</table>\n<h3>Services</h3>\n");
            if (p_model.m_services == null)
            {
                // A null services object ends the section right after the heading, before the
                // warning count.
                m_html.Append("<p>-</p>\n");
                return;
            }
            // The count paragraph is highlighted only when at least one service carries a warning.
            m_html.AppendFormat("<p{0}>Services with warning: {1}</p>\n", p_model.m_services.warn > 0 ? " class=\"mark\"" : "", p_model.m_services.warn);
            m_html.Append("<table>\n<tr><th>Name</th><th>Caption</th><th>Start mode</th><th>State</th><th>Warning</th></tr>\n");
            foreach (KeyValuePair<ServiceObj, bool> service in p_model.m_services.service)
            {
                // The bool value of each entry is its warning flag; it both highlights the row and
                // fills the Warning column.
                m_html.AppendFormat("<tr{0}><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>\n",
                    service.Value ? " class=\"mark\"" : "", Encode(service.Key.name), Encode(service.Key.caption),
                    Encode(service.Key.startUpMode), Encode(service.Key.isStarted), service.Value ? "Warning" : "");
            }
            m_html.Append("</table>\n");
        }

        private void AddNetwork(NetworkCollectorModel p_model)
        {
            AddSection("Network");
            m_html.Append("<table>\n<tr><th>Adapter</th><th>MAC</th><th>IPv4</th><th>IPv6</th><th>Subnets</th><th>Gateways</th></tr>\n");
            if (p_model.m_adapterData != null)
            {
                foreach (NetworkAdapterData adapter in p_model.m_adapterData)
                {
                    m_html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>\n",
                        Encode(adapter.m_cardName), Encode(adapter.m_mac), Encode(adapter.m_IPv4), Encode(adapter.m_IPv6),
                        Encode(adapter.m_subnets), Encode(adapter.m_defGateways));
                }
            }
            m_html.Append("</table>\n<table>\n");
            // The public addresses are static fields of NetworkAdapterData, not part of this
            // model, so they show whatever was stored there last.
            AddRow("Public IPv4", Encode(NetworkAdapterData.m_pubIp));
            AddRow("Public IPv6", Encode(NetworkAdapterData.m_pubIpv6));
            // Shows the nullable ECN state as three states: null is "unknown", true is "on" and
            // false is "off".
            AddRow("ECN state", p_model.m_ecnState == null ? "unknown" : (p_model.m_ecnState.Value ? "on" : "off"));
            AddRow("ipconfig", Link(p_model.m_ipConfigPath));
            AddRow("tracert IPv4", Link(p_model.m_tracertPathV4));
            AddRow("tracert IPv6", Link(p_model.m_tracertPathV6));
            AddRow("Route table", Link(p_model.m_routeTablePath));
            AddRow("nslookup", Link(p_model.m_nslookupPath));
            AddRow("hosts", Link(p_model.m_hostsFilePath));
            m_html.Append("</table>\n");
        }

        private void AddProxy(ProxyInformationCollectorModel p_model)
        {
            AddSection("Proxy");
            if (p_model.m_proxyDataHelper != null)
            {
                foreach (KeyValuePair<string, ProxyInformationData> source in p_model.m_proxyDataHelper)
                {
                    ProxyInformationData data = source.Value;
                    List<string> proxies = new List<string>();
                    if (data.getProxyDictionary() != null)
                    {
                        foreach (KeyValuePair<string, string> proxy in data.getProxyDictionary())
                        {
                            // Each name and address is encoded before the join, because AddRow
                            // inserts its value as it stands and "<br>" must stay markup.
                            proxies.Add(Encode(proxy.Key) + ": " + Encode(proxy.Value));
                        }
                    }
                    List<string> proxyFree = new List<string>();
                    if (data.getProxyFreeURL() != null)
                    {
                        foreach (string url in data.getProxyFreeURL())
                        {
                            proxyFree.Add(Encode(url));
                        }
                    }
                    m_html.AppendFormat("<h3>{0}</h3>\n<table>\n", Encode(source.Key));
                    AddRow("Proxy on", data.getProxyActivated() ? "yes" : "no");
                    // An empty list shows "-" instead of an empty cell.
                    AddRow("Proxies", proxies.Count > 0 ? String.Join("<br>", proxies) : "-");
                    AddRow("Addresses without proxy", proxyFree.Count > 0 ? String.Join("<br>", proxyFree) : "-");
                    AddRow("No proxy for local addresses", data.getLocalAdressProxy() ? "yes" : "no");
                    AddRow("SOCKS version", data.getSocksVersion().ToString());
                    // Null means the setting could not be read, shown as "unknown" and not as
                    // "no".
                    AddRow("Remote DNS", data.getRemoteDNS() == null ? "unknown" : (data.getRemoteDNS().Value ? "yes" : "no"));
                    AddRow("Auto-config URL", Encode(data.getAutoConfigURL()));
                    m_html.Append("</table>\n");
                }
            }
            m_html.Append("<table>\n");
            AddRow("WPAD", Link(p_model.m_wpadPath));
            AddRow("Connection test IPv4", Link(p_model.m_proxyErrorDetectionIPv4Path));
            AddRow("Connection test IPv6", Link(p_model.m_proxyErrorDetectionIPv6Path));
            m_html.Append("</table>\n");
        }

        private void AddSoftware(string p_title, List<SoftwareData> p_software)
        {
            // The title is not encoded; both callers pass fixed text.
            m_html.AppendFormat("<h3>{0}</h3>\n<table>\n<tr><th>Program</th><th>Version</th></tr>\n", p_title);
            if (p_software != null)
            {
                foreach (SoftwareData software in p_software)
                {
                    m_html.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>\n", Encode(software.m_programname), Encode(software.m_version));
                }
            }
            m_html.Append("</table>\n");
        }

        private void AddSection(string p_title)
        {
            // Not encoded either; every title passed in is a fixed literal.
            m_html.AppendFormat("<h2>{0}</h2>\n", p_title);
        }

        /// <summary>
        /// A table row; the label is encoded, the value is HTML already.
        /// </summary>
        private void AddRow(string p_label, string p_html)
        {
            // The label is always encoded, but p_html goes in as it is, so callers must pass text
            // that is already encoded or built markup.
            m_html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>\n", Encode(p_label), p_html);
        }

        private static string Encode(string p_text)
        {
            // Null and empty strings both become "-", so an empty value cannot be told apart from
            // a missing one.
            return String.IsNullOrEmpty(p_text) ? "-" : WebUtility.HtmlEncode(p_text);
        }

        private static string Links(List<string> p_paths)
        {
            List<string> links = new List<string>();
            if (p_paths != null)
            {
                foreach (string path in p_paths)
                {
                    // Null and empty paths are skipped. If none is left, the cell shows "-"
                    // instead of being left blank.
                    if (!String.IsNullOrEmpty(path))
                    {
                        links.Add(Link(path));
                    }
                }
            }
            return links.Count > 0 ? String.Join("<br>", links) : "-";
        }

        /// <summary>
        /// A link to a collected file, relative to the page when the file lies below the temp
        /// folder. A file that does not exist is shown as text only.
        /// </summary>
        private static string Link(string p_path)
        {
            if (String.IsNullOrEmpty(p_path))
            {
                return "-";
            }
            // A path that File.Exists rejects, whether missing or not readable, is shown as
            // encoded text without a link.
            if (!File.Exists(p_path))
            {
                return Encode(p_path);
            }
            string path = p_path.Replace('\\', '/');
            // Trimming and then adding one slash makes root end in exactly one "/", so
            // "C:/Temp/SC/" does not match a file under "C:/Temp/SCX/".
            string root = Controller.m_tempPath == null ? null : Controller.m_tempPath.Replace('\\', '/').TrimEnd('/') + "/";
            // The match ignores case, so "c:/temp/sc/…" still counts as below a root of
            // "C:/Temp/SC/".
            bool relative = root != null && path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            if (relative)
            {
                path = path.Substring(root.Length);
            }
            string[] parts = path.Split('/');
            // Each segment is escaped on its own so the "/" separators are kept. Example with root
            // "C:/Temp/SC/": the file "C:\Temp\SC\Data\Log 1.txt" becomes the href
            // "Data/Log%201.txt".
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Uri.EscapeDataString(parts[i]);
            }
            string href = String.Join("/", parts);
            if (!relative)
            {
                href = "file:///" + href.TrimStart('/').Replace("%3A", ":");
            }
            // The href and the shown path are both HTML-encoded, so quotes and ampersands cannot
            // break out of the attribute or the text.
            return String.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(href), WebUtility.HtmlEncode(path));
        }
    }
}
