// Stand-in for the OPC server client (DeviceOpcNetEx), which cannot be had here: no OPC server
// is reached. Connecting succeeds for any configured server and the server never shuts down.
using DeviceServiceEx;
using DeviceServiceEx.Device;
using DeviceServiceEx.NetWork.ReceiveEvent;

namespace DeviceOpcNetEx
{
    public class Server : IOPCServer
    {
        public event ServerShutDownArgs ServerShutDown;

        private DeviceServer deviceServer;

        public bool ConnectRemoteServer(DeviceServer deviceServer)
        {
            this.deviceServer = deviceServer;
            return deviceServer != null;
        }

        public void DisConnectRemoteServer()
        {
            deviceServer = null;
        }
    }
}
