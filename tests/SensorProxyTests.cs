/*
 * Checks how SensorProxy reads roll from the static Inclinometer reading source: no source gives
 * 0, a source is read afresh on every poll, and a proxy keeps a sensor it once found until a poll
 * count runs out. Every test clears the static source in a finally block so later tests start
 * without one.
 */
using SensorInput;
using Windows.Devices.Sensors;
using Xunit;

namespace TheBridge.Tests
{
    [Collection("GameWorld")]
    public class SensorProxyTests
    {
        [Fact]
        public void RollComesFromTheSensorAndIsZeroWithoutOne()
        {
            try
            {
                Inclinometer.SetReadingSource(null);
                Assert.Equal(0f, new SensorProxy().GetRoll());

                float roll = 12.5f;
                // The lambda captures the local roll, so changing it below changes the next
                // reading and shows each poll reads the source anew.
                Inclinometer.SetReadingSource(() => roll);
                SensorProxy proxy = new SensorProxy();
                Assert.Equal(12.5f, proxy.GetRoll());
                roll = -3f;
                Assert.Equal(-3f, proxy.GetRoll());
            }
            finally
            {
                Inclinometer.SetReadingSource(null);
            }
        }

        [Fact]
        public void ProxyAsksForTheSensorAgainAfterAThousandUnchangedPolls()
        {
            try
            {
                Inclinometer.SetReadingSource(() => 5f);
                SensorProxy proxy = new SensorProxy();
                proxy.GetRoll();
                // The sensor goes away: the proxy keeps its old one until the count runs out.
                Inclinometer.SetReadingSource(null);
                // The earlier poll, these 998 and the next one make 1000 polls that still read 5;
                // the 1001st asks again, finds no sensor and gives 0.
                for (int i = 1; i < 999; i++)
                    Assert.Equal(5f, proxy.GetRoll());
                Assert.Equal(5f, proxy.GetRoll());
                Assert.Equal(0f, proxy.GetRoll());
            }
            finally
            {
                Inclinometer.SetReadingSource(null);
            }
        }
    }
}
