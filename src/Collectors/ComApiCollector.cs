/*
 * Probes whether a COM automation interface can be reached in two ways and records each outcome as
 * a labelled text pair. The first way runs a PowerShell script that creates the COM object and
 * prints its ApiVersion; the second goes through an interop wrapper from DataHelper.
 * StartCollecting drives the sequence: when the PowerShell probe fails and installation was
 * requested, installApi runs the executable in the configured folder with --InstallAPI, through a
 * script that first tries to get administrator rights. The m_isBlitz flag picks one of two
 * products for every step, and the pairs end up in a ComApiCollectorModel that GetCollectedData
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;

namespace SupportCollector.Collectors
{
    class ComApiCollector : Collector
    {
        #region private
        /// <summary>
        /// Assigned only when StartCollecting reaches its end without an exception; otherwise it
        /// keeps its previous value, which is null before the first complete run, and
        /// GetCollectedData returns that.
        /// </summary>
        SupportCollector.CollectorReturnModels.ComApiCollectorModel m_collModel;
        //Result List containing key value pairs of messages.
        List<KeyValuePair<string, string>> results;
        /// <summary>
        /// Selects the Blizz probe script, install executable and interop wrapper instead of the
        /// FenneTo ones, in every step of StartCollecting.
        /// </summary>
        bool m_isBlitz;
        /// <summary>
        /// When true, a failed PowerShell probe is followed by an install attempt; the probe is not
        /// repeated after installing.
        /// </summary>
        bool m_install;
        /// <summary>
        /// Folder holding the executable that installApi runs; null or empty makes installApi
        /// return false without running anything.
        /// </summary>
        string m_installationDir;
        /// <summary>
        /// Prepended verbatim to every result key, so a prefix of "X_" turns "POWERSHELL API TEST"
        /// into "X_POWERSHELL API TEST".
        /// </summary>
        string m_additionalTvVersionName;
        /// <summary>
        /// checkApi runs each entry as its own script, and each must print something for the probe
        /// to pass. Creating the object and reading ApiVersion in one script leaves the output
        /// empty when either step fails.
        /// </summary>
        string[] m_commandsCheckTV = new string[]
        {
            "$app = new-object -com FenneTo.Application; $app.ApiVersion;"
        };
        string[] m_commandsCheckBlizz = new string[]
        {
            "$app = new-object -com Blizz.Application; $app.ApiVersion;"
        };

        /// <summary>
        /// PowerShell prefix for the install command. When the current identity is not in the
        /// built-in Administrators role, it starts a new PowerShell process with the runas verb,
        /// passes the running script's definition as arguments, and exits. The rest of the script
        /// then runs only in that new process; with administrator rights it falls through to the
        /// command that follows.
        /// </summary>
        string elevateCode = @"$myWindowsID=[System.Security.Principal.WindowsIdentity]::GetCurrent()
            $myWindowsPrincipal=new-object System.Security.Principal.WindowsPrincipal($myWindowsID)
            $adminRole=[System.Security.Principal.WindowsBuiltInRole]::Administrator
            if (!$myWindowsPrincipal.IsInRole($adminRole))
             {
                $newProcess = new-object System.Diagnostics.ProcessStartInfo ""PowerShell"";
                $newProcess.Arguments = $myInvocation.MyCommand.Definition;
                $newProcess.Verb = ""runas"";
                [System.Diagnostics.Process]::Start($newProcess);
                exit
            }
            ";
        #endregion

        /// <summary>
        /// Only stores the settings; no probing happens until StartCollecting is called.
        /// </summary>
        public ComApiCollector(string path, bool install, string additionalTvVersionName, bool isBlitz)
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
            this.m_installationDir = path;
            this.m_install = install;
            this.m_additionalTvVersionName = additionalTvVersionName;
            this.m_isBlitz = isBlitz;
        }

        public override void StartCollecting()
        {
            try
            {
                // A fresh list on every call, so results from a previous run never mix into the
                // new model.
                results = new List<KeyValuePair<string, string>>();
                Logger.WriteInfo(string.Format("{0} : Start API collecting in directory \"{1}\"", this.ToString(), this.m_installationDir));

                //check whether API commands work
                Logger.WriteInfo(string.Format("{0} : Check API ", this.ToString()));
                // The PowerShell probe fails when RunScript throws or the script prints no API
                // version, as when the object could not be created.
                if (!checkApi())
                {
                    //test if api commands work
                    Logger.WriteInfo(String.Format("{0} : Powershell Check API failed ", this.ToString()));
                    results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "POWERSHELL API TEST", "Test failed"));

                    //if the install flag is set, try to install com API
                    if (this.m_install)
                    {
                        Logger.WriteInfo(String.Format("{0} : Install API ", this.ToString()));
                        // installApi does not throw: it returns false for an empty folder, a
                        // failed script or any exception, and each of those cases lands here.
                        if (!installApi())
                        {
                            Logger.WriteInfo(string.Format("{0} : Install API failed ", this.ToString()));
                            results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "API INSTALLATION", "API could not be installed"));
                        }
                        else
                        {
                            Logger.WriteInfo(string.Format("{0} : Install API successful ", this.ToString()));
                            results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "API INSTALLATION", "API successfully installed"));
                        }
                    }
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0} :Powershell check API successful ", this.ToString()));
                    results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "POWERSHELL API TEST", "Test success"));
                }

                // The interop check runs whether or not the PowerShell probe passed or an install
                // was tried. An exception from the interop wrapper jumps to the catch below and
                // leaves m_collModel unset.
                if (m_isBlitz)
                {
                    if (!checkAPIInterOpBlizz())
                    {
                        Logger.WriteInfo(String.Format("{0} : InterOp check API failed ", this.ToString()));
                        results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "INTEROP API TEST", "Test failed"));
                    }
                    else
                    {
                        Logger.WriteInfo(String.Format("{0} : InterOp check API successful ", this.ToString()));
                        results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "INTEROP API TEST", "Test success"));
                    }
                }
                else
                {
                    if (!checkAPIInterOpTV())
                    {
                        Logger.WriteInfo(String.Format("{0} : InterOp check API failed ", this.ToString()));
                        results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "INTEROP API TEST", "Test failed"));
                    }
                    else
                    {
                        Logger.WriteInfo(String.Format("{0} : InterOp check API successful ", this.ToString()));
                        results.Add(new KeyValuePair<string, string>(m_additionalTvVersionName + "INTEROP API TEST", "Test success"));
                    }
                }
                // Built only after both checks, so the model holds a POWERSHELL API TEST entry and
                // an INTEROP API TEST entry, plus an API INSTALLATION entry when an install was
                // attempted.
                m_collModel = new SupportCollector.CollectorReturnModels.ComApiCollectorModel(results);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the caller sees them only as GetCollectedData
                // returning no new model.
                Logger.WriteInfo(String.Format("{0} : Error while collecting API info ({1}) ", this.ToString(), e.ToString()));
            }
            Logger.WriteInfo(String.Format("{0} : End API collecting ", this.ToString()));
        }

        public override string ToString()
        {
            return "ComApiCollector";
        }

        /// <summary>
        /// Returns the collected data.
        /// </summary>
        /// <returns>CollectorModel containing the collected Data</returns>
        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            return this.m_collModel;
        }

        public override System.Type GetType()
        {
            return typeof(ComApiCollector);
        }

        #region private methods
        /// <summary>
        /// Returns false at the first command whose script throws or prints nothing; with an empty
        /// command list it returns true.
        /// </summary>
        private bool checkApi()
        {
            // With one command in each list, this comes down to a single script run whose output
            // must contain something other than white space.
            if (m_isBlitz)
            {
                foreach (string command in m_commandsCheckBlizz)
                {
                    string output = RunScript(command);
                    if (String.IsNullOrWhiteSpace(output))
                    {
                        return false;
                    }
                }
            }
            else
            {
                foreach (string command in m_commandsCheckTV)
                {
                    string output = RunScript(command);
                    if (String.IsNullOrWhiteSpace(output))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool installApi()
        {
            try
            {
                string command = "";
                //build Powershell call
                if (this.m_installationDir != null && this.m_installationDir != "")
                {
                    // Doubling each single quote keeps the folder valid inside a single-quoted
                    // PowerShell string: a folder named It's becomes 'It''s'.
                    string quotedDir = this.m_installationDir.Replace("'", "''");
                    if (m_isBlitz)
                    {
                        command = elevateCode + " cd '" + quotedDir + "'; .\\Blizz.exe --InstallAPI";
                    }
                    else
                    {
                        command = elevateCode + " cd '" + quotedDir + "'; .\\FenneTo.exe --InstallAPI";
                    }
                    // RunScript yields null only when running the pipeline threw. Any other
                    // result, including empty output or the elevation branch exiting after
                    // starting the new process, counts as a successful install.
                    string output = RunScript(command);
                    if (output == null)
                    {
                        //installation failed
                        return false;
                    }
                    else
                    {
                        //installation successful
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0} : Error when trying to call RunScript() ({1})", ToString(), e.ToString()));
                return false;
            }
        }

        private string RunScript(string script)
        {
            System.Collections.ObjectModel.Collection<PSObject> psObject;
            try
            {
                // Each call opens its own default runspace, so no variables such as $app carry
                // over from one script to the next.
                Runspace runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.AddScript(script);

                // Piping through Out-String turns whatever the script emits into formatted text,
                // so the caller gets strings instead of raw objects.
                pipeline.Commands.Add("Out-String");
                psObject = pipeline.Invoke();
                runspace.Close();
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0} : Error when trying to execute PowerShell command ({1})", ToString(), e.ToString()));
                // Null marks a failed run and differs from the empty string returned when the
                // pipeline produced no objects. checkApi treats both as failure; installApi treats
                // only null as failure.
                return null;
            }

            // Each returned object is written on its own line, so the result ends with a line
            // break whenever there is output.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (PSObject obj in psObject)
            {
                stringBuilder.AppendLine(obj.ToString());
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Checks if fenneto can be accessed via interop.
        /// </summary>
        /// <returns></returns>
        private bool checkAPIInterOpTV()
        {
            // Success means only that the wrapper's Access property is non-null; no API call is
            // made, and any exception from the wrapper reaches the catch in StartCollecting.
            DataHelper.FenneToAPI InterOp = new DataHelper.FenneToAPI();

            FenneTo.TvApplication app = InterOp.Access;
            if (null == app)
            {
                return false;
            }
            return true;
        }

        private bool checkAPIInterOpBlizz()
        {
            DataHelper.BlizzAPI InterOp = new DataHelper.BlizzAPI();

            // Same null test as checkAPIInterOpTV, made against the Blizz wrapper and its
            // BlizzApplication type.
            Blizz.BlizzApplication app = InterOp.Access;
            if (null == app)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
