// Stand-in for the device service library (DeviceService), which cannot be had here: plain
// data, the members LoadDeviceXml sets.
using System.Collections.Generic;

namespace DeviceService.Device
{
    public class DeviceService
    {
        public string IP { get; set; }

        public int Port { get; set; }

        public string StationNo { get; set; }

        public string Name { get; set; }

        public string LineNo { get; set; }

        public List<Group> listGroups { get; set; }
    }

    public class Group
    {
        public string Name { get; set; }

        public string Sort { get; set; }

        public List<Device> listDevices { get; set; }
    }

    public class Device
    {
        public string IO_Address { get; set; }

        public int Length { get; set; }

        public string Title { get; set; }

        public int Step { get; set; }

        public int DecimalDigit { get; set; }

        public int DataType { get; set; }

        public int Byte { get; set; }

        public int ClientHandle { get; set; }

        public string Type { get; set; }

        public string LanguageCode { get; set; }
    }
}
