// Stand-in for the Van subsystem service (SubVanEx) and the PLC behind it, which cannot be had
// here. It opens no socket and never uses the device's RemoteIP: it keeps one value per item
// Path in memory, as the PLC does, and answers group reads and writes and handshakes on another
// thread. SetPLCValue is the PLC's side: a test or an example sets a point as the PLC would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DriverServiceEx;
using DriverServiceEx.Device;
using DriverServiceEx.Handshake;
using DriverServiceEx.ReceiveEvent;

namespace SubVanEx
{
    public class Server : ISubServer
    {
        private readonly Dictionary<string, object> memory = new Dictionary<string, object>();

        private readonly List<SubGroup> groups = new List<SubGroup>();

        private readonly List<PLCRepuestHandshake> handshakes = new List<PLCRepuestHandshake>();

        private readonly object locker = new object();

        private bool connected;

        public bool Connect(string ip)
        {
            connected = true;
            return connected;
        }

        public ISubGroup CreateGroup(Group<Item> group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            SubGroup subGroup = new SubGroup(this, group);
            lock (locker)
            {
                groups.Add(subGroup);
            }
            if (group.Name == "DeviceState")
            {
                // The service's own connection state: ClientHandle 1 is true while connected,
                // sent on the group's first update and on every later change.
                Item state = group.ListItems.First(i => i.ClientHandle == 1);
                lock (locker)
                {
                    if (!memory.ContainsKey(state.Path))
                        memory[state.Path] = connected;
                }
                Task.Delay(group.UpdateRate).ContinueWith(t => subGroup.RaiseDataChanged());
            }
            return subGroup;
        }

        public ISubGroup CreateGroup(Channel<Group<Item>> channel, string groupName)
        {
            return CreateGroup(FindGroup(channel, groupName));
        }

        public IPLCRepuestHandshake CreatePLCRepuestHandshake(Channel<Group<Item>> channel, string name)
        {
            PLCRepuestHandshake handshake = new PLCRepuestHandshake(this, FindGroup(channel, name));
            lock (locker)
            {
                handshakes.Add(handshake);
            }
            return handshake;
        }

        public IPCRequestHandshake CreatePCRequestHandshake(Channel<Group<Item>> channel, string name)
        {
            FindGroup(channel, name);
            return new PCRequestHandshake();
        }

        /// <summary>
        /// The PLC's side: sets the point at path, then raises what a PLC change raises, the
        /// DataChanged of every group holding the point and the handshakes whose request it is.
        /// </summary>
        public void SetPLCValue(string path, object value)
        {
            List<SubGroup> changed;
            List<PLCRepuestHandshake> requested;
            lock (locker)
            {
                memory[path] = value;
                changed = groups.Where(g => g.DeviceGroup.ListItems.Any(i => i.Path == path)).ToList();
                requested = handshakes.Where(h => h.Request.Path == path).ToList();
            }
            foreach (SubGroup group in changed)
                Task.Run(() => group.RaiseDataChanged());
            foreach (PLCRepuestHandshake handshake in requested)
                handshake.RequestChanged(ToItem(handshake.Request, value).BooleanValue);
        }

        internal Item[] Read(IEnumerable<Item> items)
        {
            lock (locker)
            {
                return items.Select(item =>
                {
                    object value;
                    memory.TryGetValue(item.Path, out value);
                    return ToItem(item, value);
                }).ToArray();
            }
        }

        internal Item[] Write(IEnumerable<KeyValuePair<Item, object>> values)
        {
            lock (locker)
            {
                return values.Select(pair =>
                {
                    // A point that the group does not hold cannot be written.
                    if (pair.Key == null)
                        return new Item { ResultID = false };
                    if (pair.Value != null)
                        memory[pair.Key.Path] = pair.Value;
                    object value;
                    memory.TryGetValue(pair.Key.Path, out value);
                    return ToItem(pair.Key, value);
                }).ToArray();
            }
        }

        private static Group<Item> FindGroup(Channel<Group<Item>> channel, string name)
        {
            Group<Item> group = channel.ListItems.FirstOrDefault(g => g.Name == name);
            if (group == null)
                throw new ArgumentException("No group " + name + " in channel " + channel.Name);
            return group;
        }

        private static Item ToItem(Item item, object value)
        {
            Item result = new Item { Path = item.Path, Name = item.Name, ClientHandle = item.ClientHandle, ServerHandle = item.ServerHandle, DecimalDigit = item.DecimalDigit, Byte = item.Byte, Type = item.Type, ResultID = true };
            if (value is bool)
            {
                result.BooleanValue = (bool)value;
                result.DecimalValue = result.BooleanValue ? 1 : 0;
            }
            else
            {
                double number;
                double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                result.DecimalValue = number;
                result.BooleanValue = number != 0;
            }
            return result;
        }
    }

    internal class SubGroup : ISubGroup
    {
        public event ItemValuesEventArgs DataChanged;

        public event ItemValuesEventArgs AsyncReadComplete;

        public event ItemValuesEventArgs AsyncWriteComplete;

        public Group<Item> DeviceGroup { get; private set; }

        private readonly Server server;

        private readonly List<KeyValuePair<Item, object>> writeQueue = new List<KeyValuePair<Item, object>>();

        private CancellationTokenSource writing = new CancellationTokenSource();

        public SubGroup(Server server, Group<Item> group)
        {
            this.server = server;
            DeviceGroup = group;
        }

        public void AddWriteItem(Item item, object value)
        {
            lock (writeQueue)
            {
                writeQueue.Add(new KeyValuePair<Item, object>(item, value));
            }
        }

        public void CancelAsyncWrite()
        {
            lock (writeQueue)
            {
                writing.Cancel();
            }
        }

        public void AsyncWrite(Item item, object value)
        {
            AddWriteItem(item, value);
            Send(DeviceGroup.TransactionID);
        }

        public void AsyncWrite(Item[] items, object requestHandle)
        {
            foreach (Item item in items)
                AddWriteItem(item, item.Value);
            Send(requestHandle);
        }

        public void AsyncRead(Item[] items, object requestHandle)
        {
            Task.Run(() =>
            {
                Item[] values = server.Read(items ?? DeviceGroup.GetItems());
                if (AsyncReadComplete != null)
                    AsyncReadComplete(values, requestHandle);
            });
        }

        internal void RaiseDataChanged()
        {
            if (DataChanged != null)
                DataChanged(server.Read(DeviceGroup.GetItems()), DeviceGroup.TransactionID);
        }

        private void Send(object requestHandle)
        {
            List<KeyValuePair<Item, object>> values;
            CancellationToken token;
            lock (writeQueue)
            {
                values = new List<KeyValuePair<Item, object>>(writeQueue);
                writeQueue.Clear();
                writing = new CancellationTokenSource();
                token = writing.Token;
            }
            Task.Run(() =>
            {
                if (token.IsCancellationRequested)
                    return;
                Item[] results = server.Write(values);
                if (AsyncWriteComplete != null)
                    AsyncWriteComplete(results, requestHandle);
            });
        }
    }

    /// <summary>
    /// Item 1 of the group is the PLC's request, item 2 the PC's receive.
    /// </summary>
    internal class PLCRepuestHandshake : IPLCRepuestHandshake
    {
        public event HandshakeEventArgs DeviceActionComplete;

        public event HandshakeEventArgs ReceiveONComplete;

        public event HandshakeEventArgs ReceiveOFFComplete;

        public event HandshakeEventArgs RequestOFFComplete;

        public event HandshakeEventArgs StartOFFComplete;

        private readonly Server server;

        private readonly Group<Item> group;

        private readonly object locker = new object();

        private bool waitingRequestOFF;

        public PLCRepuestHandshake(Server server, Group<Item> group)
        {
            this.server = server;
            this.group = group;
        }

        internal Item Request
        {
            get { return group.ListItems.First(i => i.ClientHandle == 1); }
        }

        public void ReceiveON()
        {
            server.Write(new[] { new KeyValuePair<Item, object>(group.ListItems.First(i => i.ClientHandle == 2), true) });
            Raise(ReceiveONComplete);
        }

        public void ReceiveOFF()
        {
            server.Write(new[] { new KeyValuePair<Item, object>(group.ListItems.First(i => i.ClientHandle == 2), false) });
            Raise(ReceiveOFFComplete);
        }

        public void GetRequestOFF()
        {
            lock (locker)
            {
                if (server.Read(new[] { Request })[0].BooleanValue)
                {
                    waitingRequestOFF = true;
                    return;
                }
            }
            Raise(RequestOFFComplete);
        }

        internal void RequestChanged(bool on)
        {
            lock (locker)
            {
                if (on)
                {
                    Raise(DeviceActionComplete);
                }
                else if (waitingRequestOFF)
                {
                    waitingRequestOFF = false;
                    Raise(RequestOFFComplete);
                }
            }
        }

        private void Raise(HandshakeEventArgs handler)
        {
            if (handler != null)
                Task.Run(() => handler(group.Name));
        }
    }

    internal class PCRequestHandshake : IPCRequestHandshake
    {
    }
}
