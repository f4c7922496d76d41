// Stand-in for System.Management.Automation (the PowerShell engine's assembly, part of Windows):
// only what ComApiCollector.RunScript calls. There is no PowerShell engine on this machine, so
// running a script fails as on a machine without PowerShell, and the caller reports that.
using System;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    /// <summary>
    /// One object of a pipeline's output.
    /// </summary>
    public class PSObject
    {
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace
    {
        public void Open()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// The commands of a pipeline, in order: scripts and command names.
    /// </summary>
    public class CommandCollection : Collection<string>
    {
        public void AddScript(string scriptContents)
        {
            Add(scriptContents);
        }
    }

    public class Pipeline
    {
        private CommandCollection m_commands = new CommandCollection();

        public CommandCollection Commands
        {
            get { return m_commands; }
        }

        /// <summary>
        /// Always throws: no PowerShell engine is installed to run the commands.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            throw new PlatformNotSupportedException(String.Format("No PowerShell engine is installed on this machine; the pipeline of {0} command(s) cannot run.", m_commands.Count));
        }
    }
}
