using Xunit;

namespace CrestronSharp.Tests
{
    public class OneWayTests
    {
        private static string Mac(string macAddress)
        {
            return "{\"macAddress\":\"02:00:00:00:" + macAddress + "\"}";
        }

        [Theory]
        [InlineData("reboot", "SetExtenderRebootCommand")]
        [InlineData("reset", "SetExtenderFactoryResetCommand")]
        public void RebootAndReset_SendACommandForEachDeviceNamed(string verb, string method)
        {
            using (Rig rig = new Rig())
            {
                // TX 9 has no device and sends nothing, so only two calls arrive.
                rig.Switch.AddTobuffer(verb + "TX 1;" + verb + "RX 2;" + verb + "TX 9;", "oneway");
                // Sent first: a queued message is dropped by a new one with the same text.
                Rig.WaitFor(() => rig.Sent(method).Count == 2);
                rig.Switch.AddTobuffer(verb + "All;", "oneway");
                // Eight calls: the two earlier ones plus six from All, which are the four outputs
                // and the two inputs.
                Rig.WaitFor(() => rig.Sent(method).Count == 8);

                // All: the outputs, then the inputs.
                Assert.Equal(new[] { Mac("01:01"), Mac("02:02"),
                    Mac("02:01"), Mac("02:02"), Mac("02:03"), Mac("02:04"), Mac("01:01"), Mac("01:02") }, rig.Sent(method));
            }
        }

        [Fact]
        public void Mute_SendsTheValueAndTheMacAddress()
        {
            using (Rig rig = new Rig())
            {
                // The value comes before the number: "muteTX 1 1" sends 1 for TX 1, and "muteRX 0
                // 2" sends 0 for RX 2.
                rig.Switch.AddTobuffer("muteTX 1 1;muteRX 0 2;", "oneway");
                Rig.WaitFor(() => rig.Sent("SetExtenderHDMIMuteCommand").Count == 2);

                Assert.Equal(new[] {
                    "{\"value\":1,\"macAddress\":\"02:00:00:00:01:01\"}",
                    "{\"value\":0,\"macAddress\":\"02:00:00:00:02:02\"}" }, rig.Sent("SetExtenderHDMIMuteCommand"));
            }
        }
    }
}
