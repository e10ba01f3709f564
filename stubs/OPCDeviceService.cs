// Stand-in for the OPC device service library (OPCDeviceService), which cannot be had here:
// plain data, the members LoadDeviceXml sets.
using System.Collections.Generic;

namespace OPCDeviceService.Device
{
    public class Server
    {
        public string ServerIP { get; set; }

        public string ServerName { get; set; }

        public bool DefaultGroupIsActive { get; set; }

        public float DefaultGroupDeadband { get; set; }

        public int DefaultGroupUpdateRate { get; set; }

        public string Name { get; set; }

        public string ChannelName { get; set; }

        public List<Group> listGroups { get; set; }
    }

    public class Group
    {
        public int UpdateRate { get; set; }

        public bool IsSubscribed { get; set; }

        public bool DataChange { get; set; }

        public bool Write { get; set; }

        public bool Read { get; set; }

        public int TransactionID { get; set; }

        public string Name { get; set; }

        public List<Item> listItems { get; set; }
    }

    public class Item
    {
        public string ItemID { get; set; }

        public int ClientHandle { get; set; }

        public int ServerHandle { get; set; }

        public int DecimalDigit { get; set; }

        public int Byte { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
