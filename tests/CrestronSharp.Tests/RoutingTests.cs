/*
 * Checks that "comb" switch text, joined until a semicolon, becomes one SetExtenderGroupIdCommand
 * for each output with the input as groupId. It also checks that presets store and recall output
 * routes. NextPoll reads the routes back as switch feedback. OUT1 to OUT4 are the MAC addresses of
 * outputs 1 to 4 in devices.json.
 */
using System.Linq;
using Xunit;

namespace CrestronSharp.Tests
{
    public class RoutingTests
    {
        private const string OUT1 = "02:00:00:00:02:01";
        private const string OUT2 = "02:00:00:00:02:02";
        private const string OUT3 = "02:00:00:00:02:03";
        private const string OUT4 = "02:00:00:00:02:04";

        private static string GroupId(string macAddress, int value)
        {
            return "{\"macAddress\":\"" + macAddress + "\",\"value\":" + value + "}";
        }

        [Fact]
        public void Switch_JoinsPiecesUntilASemicolonAndRoutesEachOutput()
        {
            using (Rig rig = new Rig())
            {
                // Nothing is sent after this piece. Only the next one completes "SW 1,2=2;", which
                // routes outputs 1 and 2 to input 2.
                rig.Switch.AddTobuffer("SW 1,", "comb");
                rig.Switch.AddTobuffer("2=2;", "comb");
                Rig.WaitFor(() => rig.Sent("SetExtenderGroupIdCommand").Count == 2);

                Assert.Equal(new[] { GroupId(OUT1, 2), GroupId(OUT2, 2) }, rig.Sent("SetExtenderGroupIdCommand"));
                // The poll reports all four outputs, so only the two routed ones are checked, as a
                // subset.
                Assert.Subset(rig.NextPoll().ToHashSet(), new[] { "SW 1=2; comb", "SW 2=2; comb" }.ToHashSet());
            }
        }

        [Fact]
        public void Switch_SkipsAnUnknownOutputAndKeepsTheRestAfterAnUnknownInput()
        {
            using (Rig rig = new Rig())
            {
                // Output 9 is skipped while output 1 is still routed. Input 7 drops SW 2 but not
                // SW 3 in the same piece, which gives three calls in all.
                rig.Switch.AddTobuffer("SW 9,1=2;", "comb");
                rig.Switch.AddTobuffer("SW 2=7;SW 3=1;", "comb");
                rig.Switch.AddTobuffer("SW 4=1;", "comb");
                Rig.WaitFor(() => rig.Sent("SetExtenderGroupIdCommand").Count == 3);

                Assert.Equal(new[] { GroupId(OUT1, 2), GroupId(OUT3, 1), GroupId(OUT4, 1) }, rig.Sent("SetExtenderGroupIdCommand"));
            }
        }

        [Fact]
        public void StorePreset_MapsEachKnownOutputAndSkipsAnUnknownOne()
        {
            using (Rig rig = new Rig())
            {
                // Output 9 has no device and is left out of the mapping. The name "Profile 3"
                // follows the preset number.
                rig.Switch.storePreset(3, "1,9,3");
                Rig.WaitFor(() => rig.Sent("SetExtenderMapping").Count == 1);

                Assert.Equal("[{\"Index\":3,\"mappings\":["
                    + "{\"deviceName\":\"OUT1-Lobby\",\"groupId\":1,\"deviceType\":\"RX\",\"macAddress\":\"" + OUT1 + "\"},"
                    + "{\"deviceName\":\"OUT3-Bar\",\"groupId\":2,\"deviceType\":\"RX\",\"macAddress\":\"" + OUT3 + "\"}"
                    + "],\"name\":\"Profile 3\"}]", rig.Sent("SetExtenderMapping")[0]);
            }
        }

        [Fact]
        public void RecallPreset_SendsItsNumberAndTheNextPollShowsItsRoutes()
        {
            using (Rig rig = new Rig())
            {
                // The preset is stored before the switch, so the recall brings back routes 1=1 and
                // 3=2 rather than the later 1=2 and 3=1.
                rig.Switch.storePreset(3, "1,3");
                rig.Switch.AddTobuffer("SW 1=2;SW 3=1;", "comb");
                rig.Switch.RecallPreset(3);
                Rig.WaitFor(() => rig.Sent("SetCurrentExtenderMapping").Count == 1);

                // The recall sends only the preset number.
                Assert.Equal("{\"value\":3}", rig.Sent("SetCurrentExtenderMapping")[0]);
                Assert.Subset(rig.NextPoll().ToHashSet(), new[] { "SW 1=1; comb", "SW 3=2; comb" }.ToHashSet());
            }
        }
    }
}
