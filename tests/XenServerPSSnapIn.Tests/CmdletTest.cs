using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.Json.Nodes;
using Xunit;

// XENAPI_STANDIN_DB is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrotro.XenServer.Commands.Tests
{
    // Each test gets its own copy of the sample database, with two VBDs, and runs its script in a new runspace
    // that imports the built module as pwsh would.
    public abstract class CmdletTest : IDisposable
    {
        protected const string Disk = "OpaqueRef:ddbff1c3-993e-4f41-baa1-a2a56ad9e3ca";
        protected const string DiskUuid = "e9fcee6e-def7-43b7-a6a5-add6509f9e6b";
        protected const string Connect = "Connect-XenServer -Server xs1 -UserName root -Password secret\n";

        private readonly string database = Path.GetTempFileName();

        protected CmdletTest()
        {
            // Overwrite must be true because GetTempFileName has already created the file.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-standin-db.json"), database, true);
            // Every test points the stubs at its own copy. The assembly attribute keeps tests from
            // overlapping on this variable.
            Environment.SetEnvironmentVariable("XENAPI_STANDIN_DB", database);
        }

        public void Dispose()
        {
            File.Delete(database);
        }

        protected string Database => File.ReadAllText(database);

        /// <summary>
        /// Re-reads the file on each access, so it reflects the cmdlet's latest write.
        /// </summary>
        protected JsonNode Disk0 => JsonNode.Parse(Database)[Disk];

        // Runs the script and returns its output and error messages, one a line.
        protected static string Run(string script)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                string module = Path.Combine(AppContext.BaseDirectory, "XenServerPSSnapIn.dll");
                // DisableNameChecking hides the warning Import-Module gives for names with ':'
                // such as Set-XenServer:VBD.Type.
                ps.AddScript("Import-Module '" + module + "' -DisableNameChecking\n" + script);
                // All output comes before all errors, whatever order they were written in.
                var output = ps.Invoke().Select(o => o.ToString()).Concat(ps.Streams.Error.Select(e => e.ToString()));
                return string.Join("\n", output);
            }
        }
    }
}
