/*
 * Reads the connection reports queued by the shared scale. The first report is the startup
 * connect; after that, turning DeviceState 1 off and then on must each give one matching report
 * within 15 seconds.
 */
using Xunit;

namespace CustomScale.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectionCompleteFollowsTheDeviceState()
        {
            bool connected;
            Assert.True(PLC.Connections.TryTake(out connected, 15000));
            Assert.True(connected);

            PLC.Set("DeviceState", 1, false);
            Assert.True(PLC.Connections.TryTake(out connected, 15000));
            Assert.False(connected);

            PLC.Set("DeviceState", 1, true);
            Assert.True(PLC.Connections.TryTake(out connected, 15000));
            Assert.True(connected);
        }
    }
}
