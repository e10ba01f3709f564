// Stand-in for the Van driver library (DriverServiceEx), which cannot be had here: the device
// tree that LoadDeviceXml fills and the sub-server, group and handshake interfaces that VanScale
// calls. Only the members the program uses; SubVanEx.Server implements the interfaces.
using System.Collections.Generic;
using System.Linq;
using DriverServiceEx.Device;
using DriverServiceEx.Handshake;

namespace DriverServiceEx
{
    /// <summary>
    /// Van子系统通信服务器
    /// </summary>
    public interface ISubServer
    {
        bool Connect(string ip);

        ISubGroup CreateGroup(Group<Item> group);

        ISubGroup CreateGroup(Channel<Group<Item>> channel, string groupName);

        IPLCRepuestHandshake CreatePLCRepuestHandshake(Channel<Group<Item>> channel, string name);

        IPCRequestHandshake CreatePCRequestHandshake(Channel<Group<Item>> channel, string name);
    }

    /// <summary>
    /// 子组：读写一个Group的点位
    /// </summary>
    public interface ISubGroup
    {
        event ReceiveEvent.ItemValuesEventArgs DataChanged;

        event ReceiveEvent.ItemValuesEventArgs AsyncReadComplete;

        event ReceiveEvent.ItemValuesEventArgs AsyncWriteComplete;

        Group<Item> DeviceGroup { get; }

        /// <summary>
        /// 加入写入队列，随下一次AsyncWrite一起写入
        /// </summary>
        void AddWriteItem(Item item, object value);

        void CancelAsyncWrite();

        void AsyncWrite(Item item, object value);

        void AsyncWrite(Item[] items, object requestHandle);

        /// <summary>
        /// items为null时读取整个Group
        /// </summary>
        void AsyncRead(Item[] items, object requestHandle);
    }
}

namespace DriverServiceEx.ReceiveEvent
{
    public delegate void ItemValuesEventArgs(Item[] ItemValues, object requestHandle);

    public delegate void HandshakeEventArgs(object ActionEventArgs);
}

namespace DriverServiceEx.Handshake
{
    /// <summary>
    /// PLC请求形式握手：点位1为PLC请求，点位2为PC接收
    /// </summary>
    public interface IPLCRepuestHandshake
    {
        event ReceiveEvent.HandshakeEventArgs DeviceActionComplete;

        event ReceiveEvent.HandshakeEventArgs ReceiveONComplete;

        event ReceiveEvent.HandshakeEventArgs ReceiveOFFComplete;

        event ReceiveEvent.HandshakeEventArgs RequestOFFComplete;

        event ReceiveEvent.HandshakeEventArgs StartOFFComplete;

        void ReceiveON();

        void ReceiveOFF();

        void GetRequestOFF();
    }

    /// <summary>
    /// PC请求形式握手
    /// </summary>
    public interface IPCRequestHandshake
    {
    }
}

namespace DriverServiceEx.Device
{
    public class Device<T>
    {
        public string Name { get; set; }

        public string RemoteIP { get; set; }

        public int RemotePort { get; set; }

        public List<T> ListItems { get; set; }
    }

    public class Channel<T>
    {
        public string Name { get; set; }

        public string LineNo { get; set; }

        public List<T> ListItems { get; set; }

        /// <summary>
        /// 驱动标识，即通道名
        /// </summary>
        public string DriverIdentifier
        {
            get { return Name; }
        }
    }

    public class Group<T> where T : Item
    {
        public string Name { get; set; }

        public int UpdateRate { get; set; }

        public bool DataChange { get; set; }

        public bool Write { get; set; }

        public bool Read { get; set; }

        public int TransactionID { get; set; }

        public List<T> ListItems { get; set; }

        /// <summary>
        /// 设置待写入的值
        /// </summary>
        public void SetItem(int clientHandle, object value)
        {
            ListItems.First(i => i.ClientHandle == clientHandle).Value = value;
        }

        public Item[] GetItems()
        {
            return ListItems.Cast<Item>().ToArray();
        }
    }

    public class Item
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public int ClientHandle { get; set; }

        public int ServerHandle { get; set; }

        public int DecimalDigit { get; set; }

        public int Byte { get; set; }

        public string Type { get; set; }

        public bool ResultID { get; set; }

        public bool BooleanValue { get; set; }

        public double DecimalValue { get; set; }

        /// <summary>
        /// SetItem设置、GetItems写入的值
        /// </summary>
        internal object Value { get; set; }
    }
}
