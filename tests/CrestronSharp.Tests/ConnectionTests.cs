using System;
using System.Linq;
using Xunit;

namespace CrestronSharp.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// The request line a poll makes; tests count it to tell polls apart from logins.
        /// </summary>
        private const string POLL = "POST /api APIAutoAVSetting.GetExtenderSetting";

        [Fact]
        public void Initialise_LogsInPollsAndReportsTheConfiguration()
        {
            using (Rig rig = new Rig())
            {
                // Other reports may appear, but each listed one must. Outputs 1 and 2 start on
                // input 1, and outputs 3 and 4 on input 2.
                Assert.Subset(rig.Reports.ToHashSet(), new[] {
                    "Status CONNECTED", "State 1", "Config OK",
                    "In 1 BluRay", "In 2 Laptop", "Out 1 Lobby", "Out 2 Boardroom", "Out 3 Bar", "Out 4 Office",
                    "SW 1=1; comb", "SW 2=1; comb", "SW 3=2; comb", "SW 4=2; comb" }.ToHashSet());
                // Exact order: by the time the Rig is built, one login and then one poll have been
                // made.
                Assert.Equal(new[] { "POST /login", POLL }, rig.StandIn.Requests);

                // At once: the poll timer would take 10 s.
                DateTime asked = DateTime.UtcNow;
                rig.NextPoll();
                Assert.InRange((DateTime.UtcNow - asked).TotalSeconds, 0, 5);
                Assert.Equal(2, rig.StandIn.Requests.Count(r => r == POLL));
            }
        }

        [Fact]
        public void Initialise_RefusesAnAddressThatIsNotDottedIPv4()
        {
            using (Rig rig = new Rig(null))
            {
                // The malformed address must stop Initialise before any report or request.
                rig.Switch.Initialise("127.0.0.x", (ushort)rig.Port, 10, "admin", "secret");

                // A good address reports CONNECTED before Initialise returns.
                Assert.Empty(rig.Reports);
                Assert.Empty(rig.StandIn.Requests);
            }
        }

        [Fact]
        public void WrongPassword_GivesNoConfigurationAndTheLoginIsTriedAgain()
        {
            using (Rig rig = new Rig("wrong"))
            {
                // Two logins show that the failed one is retried; WaitFor blocks until then.
                Rig.WaitFor(() => rig.StandIn.Requests.Count(r => r == "POST /login") >= 2);

                Assert.DoesNotContain(POLL, rig.StandIn.Requests);
                Assert.DoesNotContain(rig.Reports, r => r.StartsWith("Config") || r.StartsWith("SW "));
                Assert.Contains("Status DISCONNECTED", rig.Reports);
            }
        }

        [Fact]
        public void Login_SendsAPasswordWithFormCharactersIntact()
        {
            using (Rig rig = new Rig("p&ss=1+%", "p&ss=1+%"))
            {
                Assert.Contains("Config OK", rig.Reports);
            }
        }

        [Fact]
        public void Poll_ReportsInput0ForAnOutputWhoseGroupHasNoInput()
        {
            // The config entry at index 5 gets group 9, which no input has, so output 4 reports
            // input 0.
            using (Rig rig = new Rig(change: devices => devices["config"][5]["groupId"] = 9))
            {
                Assert.Contains("SW 4=0; comb", rig.Reports);
            }
        }

        [Fact]
        public void ForgottenSession_LeadsToANewLoginAndTheNextPollSucceeds()
        {
            using (Rig rig = new Rig())
            {
                rig.StandIn.Stop();
                rig.StandIn = Rig.StartStandIn(rig.Port);

                rig.Switch.Reinitialise();
                Rig.WaitFor(() => rig.StandIn.Requests.Contains("POST /api (no session)"));
                rig.NextPoll();

                Assert.Equal(new[] { "POST /api (no session)", "POST /login", POLL }, rig.StandIn.Requests);
            }
        }
    }
}
