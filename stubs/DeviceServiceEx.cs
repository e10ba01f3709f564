// Stand-in for the device service library (DeviceServiceEx), which cannot be had here: the
// countdown timer VanScale uses, the OPC server interface and the OPC device tree that
// LoadDeviceXml fills. Only the members the program uses; DeviceOpcNetEx.Server implements
// IOPCServer.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceServiceEx
{
    /// <summary>
    /// 倒计时：Start或Countdown开始，Stop或CancelToken取消，到时触发TimeElapsedComplete
    /// </summary>
    public class Dountdown
    {
        public event NetWork.ReceiveEvent.TimeElapsedEventArgs TimeElapsedComplete;

        private readonly int seconds;

        private readonly object locker = new object();

        private CancellationTokenSource tokenSource;

        public Dountdown(int seconds)
        {
            this.seconds = seconds;
        }

        public void Start()
        {
            CancellationToken token;
            lock (locker)
            {
                if (tokenSource != null)
                    tokenSource.Cancel();
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
            }
            Task.Delay(seconds * 1000, token).ContinueWith(t =>
            {
                if (!t.IsCanceled && TimeElapsedComplete != null)
                    TimeElapsedComplete(new object[] { seconds });
            });
        }

        public void Countdown()
        {
            Start();
        }

        public void Stop()
        {
            CancelToken();
        }

        public void CancelToken()
        {
            lock (locker)
            {
                if (tokenSource != null)
                    tokenSource.Cancel();
            }
        }
    }

    /// <summary>
    /// OPC服务器
    /// </summary>
    public interface IOPCServer
    {
        event NetWork.ReceiveEvent.ServerShutDownArgs ServerShutDown;

        bool ConnectRemoteServer(Device.DeviceServer deviceServer);

        void DisConnectRemoteServer();
    }
}

namespace DeviceServiceEx.NetWork.ReceiveEvent
{
    public delegate void ServerShutDownArgs(string Reason);

    public delegate void TimeElapsedEventArgs(object[] ActionEventArgs);
}

namespace DeviceServiceEx.Device
{
    public class DeviceServer
    {
        public string RemoteIP { get; set; }

        public string ServerName { get; set; }

        public bool DefaultGroupIsActive { get; set; }

        public float DefaultGroupDeadband { get; set; }

        public int DefaultGroupUpdateRate { get; set; }
    }

    public class Server<T> : DeviceServer
    {
        public string Name { get; set; }

        public List<T> ListItems { get; set; }
    }

    public class Channel<T>
    {
        public string Name { get; set; }

        public string LineNo { get; set; }

        public List<T> ListItems { get; set; }
    }

    public class Group<T>
    {
        public string Name { get; set; }

        public int UpdateRate { get; set; }

        public bool IsSubscribed { get; set; }

        public bool DataChange { get; set; }

        public bool Write { get; set; }

        public bool Read { get; set; }

        public int TransactionID { get; set; }

        public List<T> ListItems { get; set; }
    }

    public class Item
    {
        public string ItemID { get; set; }

        public string Name { get; set; }

        public int ClientHandle { get; set; }

        public int ServerHandle { get; set; }

        public int DecimalDigit { get; set; }

        public int Byte { get; set; }

        public string Type { get; set; }
    }
}
