/*
 * Tests of the rules shared by the VBD cmdlets and of session selection, each running a script
 * through the built module against a fresh copy of the sample database. They check that every
 * accepted form of -VBD reaches the same record. They also check that failing calls and -WhatIf
 * leave the database file unchanged, and that a cmdlet needs a prior Connect-XenServer to the
 * server it targets.
 */
using Xunit;

namespace Obrotro.XenServer.Commands.Tests
{
    // The rules that the VBD cmdlets rest on: the forms of -VBD, the cmdlets' own errors and -WhatIf.
    public class VBDParameterTests : CmdletTest
    {
        [Theory]
        [InlineData("'" + DiskUuid + "'")]
        [InlineData("([guid]'" + DiskUuid + "')")]
        [InlineData("'" + Disk + "'")]
        [InlineData("([XenAPI.XenRef[XenAPI.VBD]]::new('" + Disk + "'))")]
        [InlineData("([XenAPI.VBD]@{opaque_ref='" + Disk + "'})")]
        public void EachFormOfVbdReachesTheSameRecord(string vbd)
        {
            // An empty result means there was neither output nor an error. The five forms are a
            // uuid string, a guid, an opaque-ref string, a XenRef and a VBD object.
            Assert.Empty(Run(Connect + "Set-XenServer:VBD.QosAlgorithmType -VBD " + vbd + " -AlgorithmType ionice"));

            Assert.Equal("ionice", (string)Disk0["qos_algorithm_type"]);
        }

        [Theory]
        [InlineData("-VBD disk0 -OtherConfig @{a='b'}", "is neither a uuid or an opaque ref")]
        [InlineData("-VBD 00000000-0000-0000-0000-000000000000 -OtherConfig @{a='b'}", "with uuid 00000000-0000-0000-0000-000000000000 does not exist")]
        [InlineData("-OtherConfig @{a='b'}", "Parameter \"VBD\" must be set")]
        [InlineData("-VBD " + DiskUuid, "Parameter \"OtherConfig\" must be set")]
        public void ErrorsLeaveTheDatabaseUnchanged(string arguments, string error)
        {
            string before = Database;

            Assert.Contains(error, Run(Connect + "Set-XenServer:VBD.OtherConfig " + arguments));

            Assert.Equal(before, Database);
        }

        [Fact]
        public void WhatIfChangesNothing()
        {
            string before = Database;

            Assert.Empty(Run(Connect + "Set-XenServer:VBD.Unpluggable -VBD " + Disk + " -Unpluggable $true -WhatIf"));

            Assert.Equal(before, Database);
        }
    }

    // Which session a cmdlet runs in.
    public class SessionTests : CmdletTest
    {
        [Fact]
        public void ACmdletBeforeAnyConnectGetsAnError()
        {
            Assert.Contains("No session is open", Run("Set-XenServer:VBD.Type -VBD " + Disk + " -Type CD"));
            Assert.Equal("Disk", (string)Disk0["type"]);
        }

        [Fact]
        public void ServerPicksAConnectedServerOnly()
        {
            Assert.Contains("No session is open for https://xs9:443", Run(Connect + "Set-XenServer:VBD.Type -VBD " + Disk + " -Type CD -Server xs9"));
            Assert.Equal("Disk", (string)Disk0["type"]);

            Assert.Empty(Run(Connect + "Set-XenServer:VBD.Type -VBD " + Disk + " -Type CD -Server xs1"));
            Assert.Equal("CD", (string)Disk0["type"]);
        }
    }
}
