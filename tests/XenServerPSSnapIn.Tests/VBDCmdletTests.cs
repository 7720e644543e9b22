/*
 * Tests that connect to xs1, run one VBD cmdlet each and then check the changed field in the
 * database file. The first test instead checks the session table that Connect-XenServer builds.
 */
using Xunit;

namespace Obrotro.XenServer.Commands.Tests
{
    // One test a job: each cmdlet changes its field of the VBD in the host's database.
    public class VBDCmdletTests : CmdletTest
    {
        [Fact]
        public void ConnectXenServerOpensTheDefaultSessionUnderItsUrl()
        {
            string output = Run(Connect + "Connect-XenServer -Url https://xs2:8443\n" +
                "$XenServerSessions.Keys | Sort-Object; $XenServerSessions.DefaultUrl");

            Assert.Equal("https://xs1:443\nhttps://xs2:8443\nhttps://xs2:8443", output);
        }

        [Fact]
        public void SetOtherConfig()
        {
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.OtherConfig -VBD " + DiskUuid + " -OtherConfig @{owner='ops'; slot=2}"));

            Assert.Equal("ops", (string)Disk0["other_config"]["owner"]);
            // The integer 2 from the hashtable is stored as the string "2", since set_other_config
            // takes a dictionary of strings.
            Assert.Equal("2", (string)Disk0["other_config"]["slot"]);
        }

        [Fact]
        public void SetQosAlgorithmParams()
        {
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.QosAlgorithmParams -VBD " + DiskUuid + " -AlgorithmParams @{class='rt'}"));

            Assert.Equal("{\"class\":\"rt\"}", Disk0["qos_algorithm_params"].ToJsonString());
        }

        [Fact]
        public void SetQosAlgorithmType()
        {
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.QosAlgorithmType -VBD " + DiskUuid + " -AlgorithmType ionice"));

            Assert.Equal("ionice", (string)Disk0["qos_algorithm_type"]);
        }

        [Fact]
        public void SetType()
        {
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.Type -VBD " + DiskUuid + " -Type Floppy"));

            Assert.Equal("Floppy", (string)Disk0["type"]);
        }

        [Fact]
        public void SetUnpluggable()
        {
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.Unpluggable -VBD " + DiskUuid + " -Unpluggable $true"));

            Assert.True((bool)Disk0["unpluggable"]);
        }
    }
}
