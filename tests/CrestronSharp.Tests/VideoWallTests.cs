using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CrestronSharp.Tests
{
    public class VideoWallTests
    {
        /// <summary>
        /// Wall1 with 2 columns and 1 row, whose cells are outputs 1 and 2, as the add test checks.
        /// </summary>
        private const string ADD = "VW add Wall1 2 1 0 1,2;";

        /// <summary>
        /// Adds Wall1, waits for the refresh that follows, and polls so that AVSwitchCS knows it.
        /// </summary>
        private static Rig RigWithWall()
        {
            Rig rig = new Rig();
            rig.Switch.AddTobuffer(ADD, "vw");
            // Waits for the delayed refresh, so later counts of SetActiveVideoWallConfig start at
            // 1.
            Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 1);
            rig.NextPoll();
            return rig;
        }

        [Fact]
        public void Add_SendsTheLayoutAndACellPerOutputThenTheActiveSetAbout2sLater()
        {
            using (Rig rig = new Rig())
            {
                rig.Switch.AddTobuffer(ADD, "vw");
                Rig.WaitFor(() => rig.Sent("AddExtenderVideoWallConfig").Count == 1);
                DateTime added = DateTime.UtcNow;
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 1);

                // The refresh follows the add after a delay of about 2 s; the range allows for
                // timing slack.
                Assert.InRange((DateTime.UtcNow - added).TotalSeconds, 1.5, 4);
                JObject wall = JObject.Parse(rig.Sent("AddExtenderVideoWallConfig")[0]);
                Assert.Equal("Wall1", (string)wall["name"]);
                Assert.Equal("{\"columns\":2,\"rows\":1}", wall["layout"].ToString(Newtonsoft.Json.Formatting.None));
                // Each cell's source is the input that feeds its output now.
                Assert.Equal(new[] { "OUT1-Lobby IN1-BluRay 1 1", "OUT2-Boardroom IN1-BluRay 1 2" },
                    wall["mapping"].Select(c => c["rxName"] + " " + c["txName"] + " " + c["row"] + " " + c["column"]));
            }
        }

        [Fact]
        public void Change_SendsOneUpdateForEachCell()
        {
            using (Rig rig = RigWithWall())
            {
                // Input 2 is Laptop, so both cells get txName IN2-Laptop and groupId 2, with one
                // update each.
                rig.Switch.AddTobuffer("VW change Wall1 2;", "vw");
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 2);
                // A second change before the next poll is refreshed too.
                rig.Switch.AddTobuffer("VW change Wall1 1;", "vw");
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 3);

                // Take(2) keeps only the first change's two updates.
                Assert.Equal(new[] {
                    "{\"id\":0,\"row\":1,\"column\":1,\"txName\":\"IN2-Laptop\",\"groupId\":2}",
                    "{\"id\":0,\"row\":1,\"column\":2,\"txName\":\"IN2-Laptop\",\"groupId\":2}" },
                    rig.Sent("UpdateExtenderVideoWallTxSetting").Take(2));
                // Wall1 is off, and the refreshes keep it off.
                Assert.Equal(new[] { "[\"\"]", "[\"\"]" }, rig.Sent("SetActiveVideoWallConfig").Skip(1));
            }
        }

        [Fact]
        public void EnableAndDisable_SendTheWallsNowActive()
        {
            using (Rig rig = RigWithWall())
            {
                rig.Switch.AddTobuffer("VW enable Wall1;", "vw");
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 2);
                rig.Switch.AddTobuffer("VW disable Wall1;", "vw");
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 3);

                // The active list names Wall1 after enable and is [""] after disable; Skip(1)
                // drops the refresh from RigWithWall.
                Assert.Equal(new[] { "[\"Wall1\"]", "[\"\"]" }, rig.Sent("SetActiveVideoWallConfig").Skip(1));
            }
        }

        [Fact]
        public void Remove_SendsTheActiveSetThenTheDelete()
        {
            // Before the remove: the add and the refresh after it.
            using (Rig rig = RigWithWall())
            {
                rig.Switch.AddTobuffer("VW remove Wall1;", "vw");
                Rig.WaitFor(() => rig.Sent("DeleteExtenderVideoWallConfig").Count == 1);

                // Skip(2) passes the add and its refresh; the active set clears Wall1 before Wall1
                // is deleted.
                Assert.Equal(new[] {
                    "POST /api APIAutoAVSetting.SetActiveVideoWallConfig [\"\"]",
                    "POST /api APIAutoAVSetting.DeleteExtenderVideoWallConfig \"Wall1\"" },
                    rig.StandIn.Requests.Where(r => r.Contains("VideoWall")).Skip(2).Take(2));
            }
        }

        [Fact]
        public void UnknownWallOrInputAndAKnownName_SendNothing()
        {
            using (Rig rig = RigWithWall())
            {
                // An unknown wall, input 9, which the switch lacks, and a second add of Wall1 must
                // all send nothing.
                rig.Switch.AddTobuffer("VW change Nowall 1;", "vw");
                rig.Switch.AddTobuffer("VW change Wall1 9;", "vw");
                rig.Switch.AddTobuffer(ADD, "vw");
                // The enable is queued last; waiting for its refresh gives the three commands
                // before it time to be handled.
                rig.Switch.AddTobuffer("VW enable Wall1;", "vw");
                Rig.WaitFor(() => rig.Sent("SetActiveVideoWallConfig").Count == 2);

                Assert.Empty(rig.Sent("UpdateExtenderVideoWallTxSetting"));
                Assert.Single(rig.Sent("AddExtenderVideoWallConfig"));
            }
        }
    }
}
