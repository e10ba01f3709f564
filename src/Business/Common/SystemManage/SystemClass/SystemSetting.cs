/*
 * Holds a plain settings class with no logic, and loads device communication settings from an XML
 * file in the application folder into shared static lists. The lists hold device services, two
 * kinds of OPC server trees and Van device trees, alongside a word-code table grouped for
 * controls. LoadDeviceXml's static constructor fills these lists once, on first use of the class.
 * SubsystemSetting and OPCSystemSetting each pick one entry by name from those lists in their own
 * static constructors and then open a connection, so touching either class parses the XML first.
 * Errors at every stage are written to the error log, not thrown, which can leave lists empty or
 * only partly filled.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceOpcNetEx;
using OPCDeviceService.Device;
using OPCDeviceService;
using DeviceService;
using DeviceService.Device;
using Common;
using DeviceServiceEx;
using DeviceServiceEx.Device;
using DriverServiceEx;
using DriverServiceEx.Device;
using AutoScale.Model.XML;
using AutoScale.BLL;

namespace CustomScale.Business.Common.SystemManage.SystemClass
{
    #region 系统参数配置类

    /// <summary>
    /// 系统参数
    /// </summary>
    public class SystemSetting
    {
        /// <summary>
        /// 设备数目
        /// </summary>
        public int ScaleNum { get; set; }
        /// <summary>
        /// 2号线设备数目
        /// </summary>
        public int Scale2Num { get; set; }

        /// <summary>
        /// 每个水桶有几个桶
        /// </summary>
        public int EachScaleBucketNum { get; set; }

        /// <summary>
        /// 工位号
        /// </summary>
        public int MachineID { get; set; }

        /// <summary>
        /// 是否存在MES系统
        /// </summary>
        public bool MESExist { get; set; }

        /// <summary>
        /// 所属BU
        /// </summary>
        public string BU_Code { get; set; }

        /// <summary>
        /// 是否连线
        /// </summary>
        public bool ContinuousProduction { get; set; }

        /// <summary>
        /// 是否打印条码
        /// </summary>
        public bool PrintBarcode { get; set; }

        /// <summary>
        /// 是否开启防呆
        /// </summary>
        public bool FoolProofing { get; set; }

        /// <summary>
        /// 自动生产条码
        /// </summary>
        public bool CreateBarcode { get; set; }

        /// <summary>
        /// 条码秤连接的串口
        /// </summary>
        public string ScanBarcodeCOM { get; set; }


        /// <summary>
        /// 水桶最低的重量值
        /// </summary>
        public int BucketLowGaugeValue { get; set; }

        /// <summary>
        /// 操作员编号
        /// </summary>
        public string OperatorID { get; set; }

        /// <summary>
        /// 通讯类型 0:专用通讯 1:三菱FX通讯 2:西门子S7协议
        /// </summary>
        public int CommType { get; set; }

        /// <summary>
        /// 维修模式
        /// </summary>
        public bool RepairState { get; set; }

        public bool LastScaleNoCheck { get; set; }

        /// <summary>
        /// 是否在线重校秤
        /// </summary>
        public bool isAutoCheckScale { get; set; }

        /// <summary>
        /// 校秤容差
        /// </summary>
        public decimal AutoCheckScaleTolerance { get; set; }

        /// <summary>
        /// 在线重校秤
        /// </summary>
        public int OnLineManualScaleType { get; set; }

        public bool MSBucket { get; set; }
    }
    #endregion


    /// <summary>
    /// 读取配置文件的信息
    /// </summary>
    public class LoadDeviceXml
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this and the lists
        /// below already exist when InitDeviceSetting adds to them. Nothing here clears them, and
        /// entries appear in file order, one per DeviceService element.
        /// </summary>
        public static List<DeviceService.Device.DeviceService> listDeviceServices = new List<DeviceService.Device.DeviceService>();

        /// <summary>
        /// Receives only OPCServer elements that have a non-empty ChannelName, together with the
        /// OPCGroup children read directly under them.
        /// </summary>
        public static List<OPCDeviceService.Device.Server> listOPCDeviceServices = new List<OPCDeviceService.Device.Server>();

        /// <summary>
        /// Receives the OPCServer elements whose ChannelName is missing or empty, with their
        /// OPCChannel trees; OPCSystemSetting looks up its server here by Name.
        /// </summary>
        public static List<DeviceServiceEx.Device.Server<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>>> listOPCDeviceServicesEx = new List<DeviceServiceEx.Device.Server<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>>>();

        /// <summary>
        /// One entry per VanService element with its channel, group and item tree; SubsystemSetting
        /// looks up its device here by Name.
        /// </summary>
        public static List<DriverServiceEx.Device.Device<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>>> listVanDeviceServicesEx = new List<DriverServiceEx.Device.Device<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>>>();

        /// <summary>
        /// Replaced outright by InitDeviceWordCode with the word bank's flat list, not appended to.
        /// </summary>
        public static List<WordCodeModel> ListWordCodeModels = new List<WordCodeModel>();

        /// <summary>
        /// Appended to by InitDeviceWordCode, one group per configured group, each holding entries
        /// that join group codes with the flat list by Code.
        /// </summary>
        public static List<WordCodeGroupModel> listWordCodeGroupModels = new List<WordCodeGroupModel>();
        /// <summary>
        /// 类的构造函数
        /// </summary>
        static LoadDeviceXml()
        {
            //调用的初始化函数
            try
            {
                // Device parsing runs before the word-code load, but each method catches and logs
                // its own exceptions. A missing or malformed XML file therefore still lets the
                // word-code load run, and this outer catch only sees errors raised outside both
                // methods.
                InitDeviceSetting();
                InitDeviceWordCode();
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 读取工控机通讯配置文件的信息
        /// </summary>
        private static void InitDeviceSetting()
        {
            try
            {

                // The whole file is loaded into memory. Ignoring comments keeps comment nodes out
                // of the ChildNodes loops below, which read attributes from every child they meet.
                XmlDocument doc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;//忽略文档里面的注释

                // The path is the application base directory plus a fixed file name. A missing or
                // unreadable file throws here, and the catch at the end then leaves all three
                // device lists empty.
                using (XmlReader reader = XmlReader.Create(AppDomain.CurrentDomain.BaseDirectory + "DeviceSettingsTest.xml", settings))
                    doc.Load(reader);

                XmlElement root = doc.DocumentElement;
                // GetElementsByTagName searches all descendants, not only direct children, so an
                // element with one of these names is picked up at any depth.
                XmlNodeList nodelistDeviceService = root.GetElementsByTagName("DeviceService");
                XmlNodeList nodeListOPCServer = root.GetElementsByTagName("OPCServer");
                XmlNodeList nodeListVan = root.GetElementsByTagName("VanService");

                // The node lists fetched above hold references to their nodes and stay usable
                // after the document variable is cleared.
                doc = null;

                //Device服务器
                DeviceService.Device.DeviceService deviceService;
                XmlNodeList xmlNodeListDeviceServiceGroup;

                DeviceService.Device.Group deviceServiceGroup;
                XmlNodeList xmlNodeListDeviceList;
                DeviceService.Device.Device device;

                foreach (XmlNode node in nodelistDeviceService)
                {
                    deviceService = new DeviceService.Device.DeviceService();
                    deviceService.listGroups = new List<DeviceService.Device.Group>();

                    // These five attributes are required: a missing one makes Attributes[...]
                    // return null and throws, and a non-numeric Port throws FormatException.
                    // Either error stops all remaining parsing, including the OPC and Van
                    // sections, and the lists keep only what was added before it.
                    deviceService.IP = node.Attributes["IP"].Value;
                    deviceService.Port = int.Parse(node.Attributes["Port"].Value);
                    deviceService.StationNo = node.Attributes["StationNo"].Value;
                    deviceService.Name = node.Attributes["Name"].Value;
                    deviceService.LineNo = node.Attributes["LineNo"].Value;

                    #region 读取Group

                    // Every child node is treated as a group and its attributes are read. Text or
                    // comment children other than XML comments would fail here, which is why
                    // comments are ignored by the reader settings.
                    xmlNodeListDeviceServiceGroup = node.ChildNodes;

                    // Each group needs both Name and Sort, and Sort is kept as text rather than
                    // parsed.
                    foreach (XmlNode node2 in xmlNodeListDeviceServiceGroup)
                    {
                        deviceServiceGroup = new DeviceService.Device.Group();
                        deviceServiceGroup.listDevices = new List<DeviceService.Device.Device>();

                        deviceServiceGroup.Name = node2.Attributes["Name"].Value;
                        deviceServiceGroup.Sort = node2.Attributes["Sort"].Value;

                        #region  读取Device

                        xmlNodeListDeviceList = node2.ChildNodes;

                        // Each child of a group becomes one device. IO_Address, Length, Title,
                        // Step, DecimalDigit and DataType are required. Byte, ClientHandle, Type
                        // and LanguageCode are optional and keep the device's default values when
                        // absent.
                        foreach (XmlNode node3 in xmlNodeListDeviceList)
                        {
                            device = new DeviceService.Device.Device();

                            device.IO_Address = node3.Attributes["IO_Address"].Value;
                            device.Length = int.Parse(node3.Attributes["Length"].Value);
                            device.Title = node3.Attributes["Title"].Value;
                            device.Step = int.Parse(node3.Attributes["Step"].Value);
                            device.DecimalDigit = int.Parse(node3.Attributes["DecimalDigit"].Value);
                            device.DataType = int.Parse(node3.Attributes["DataType"].Value);
                            if (node3.Attributes["Byte"] != null)
                                device.Byte = int.Parse(node3.Attributes["Byte"].Value); // 报警检测的百分数，实际乘以1000

                            if (node3.Attributes["ClientHandle"] != null)
                                device.ClientHandle = int.Parse(node3.Attributes["ClientHandle"].Value);

                            if (node3.Attributes["Type"] != null)
                                device.Type = node3.Attributes["Type"].Value;
                            if (node3.Attributes["LanguageCode"] != null)
                                device.LanguageCode = node3.Attributes["LanguageCode"].Value;

                            deviceServiceGroup.listDevices.Add(device);
                        }

                        #endregion

                        deviceService.listGroups.Add(deviceServiceGroup);
                    }

                    #endregion

                    // The service is added only after all its groups are parsed. An exception
                    // midway drops this service entirely, while services added earlier stay in the
                    // list.
                    listDeviceServices.Add(deviceService);

                }

                #region OPC服务器读取

                // These locals are reused across iterations. The two server references are reset
                // for each node, and opcServerChannel is reset before each node's children are
                // read.
                OPCDeviceService.Device.Server opcServer = null;
                DeviceServiceEx.Device.Server<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>> opcServerEx = null;
                XmlNodeList xmlNodeListOPCGroup;
                OPCDeviceService.Device.Group opcServerGroup;
                DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>> opcServerChannel;
                XmlNodeList xmlNodeListOPCList;
                OPCDeviceService.Device.Item opcserverItem;
                XmlNodeList xmlNodeListOPCChannel;
                DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item> opcServerChannelGroup;
                XmlNodeList xmlNodeListOPCChannelItem;
                DeviceServiceEx.Device.Item opcServerChannelItem;

                foreach (XmlNode node in nodeListOPCServer)
                {
                    // Both are reset for every server node so that its children never join the
                    // server of an earlier node.
                    opcServer = null;
                    opcServerEx = null;
                    // A non-empty ChannelName makes this node an OPCDeviceService server, and an
                    // empty or missing one makes it a DeviceServiceEx server. Each OPCServer node
                    // feeds exactly one of the two lists.
                    if (node.Attributes["ChannelName"] != null && node.Attributes["ChannelName"].Value != "")
                    {
                        opcServer = new OPCDeviceService.Device.Server();
                        opcServer.listGroups = new List<OPCDeviceService.Device.Group>();

                        if (node.Attributes["ServerIP"] != null)
                            opcServer.ServerIP = node.Attributes["ServerIP"].Value;
                        if (node.Attributes["ServerName"] != null)
                            opcServer.ServerName = node.Attributes["ServerName"].Value;
                        // Convert.ToBoolean accepts "true" or "false" in any letter case; other
                        // text throws FormatException and ends parsing.
                        if (node.Attributes["DefaultGroupIsActive"] != null)
                            opcServer.DefaultGroupIsActive = Convert.ToBoolean(node.Attributes["DefaultGroupIsActive"].Value);

                        if (node.Attributes["DefaultGroupDeadband"] != null)
                            opcServer.DefaultGroupDeadband = float.Parse(node.Attributes["DefaultGroupDeadband"].Value);

                        if (node.Attributes["DefaultGroupUpdateRate"] != null)
                            opcServer.DefaultGroupUpdateRate = Int32.Parse(node.Attributes["DefaultGroupUpdateRate"].Value);

                        if (node.Attributes["Name"] != null)
                            opcServer.Name = node.Attributes["Name"].Value;

                        // This check always passes, because the enclosing branch already required
                        // a non-empty ChannelName.
                        if (node.Attributes["ChannelName"] != null)
                            opcServer.ChannelName = node.Attributes["ChannelName"].Value;

                        // The server is added before its children are parsed, so an error inside
                        // its groups leaves a partly filled server in the list.
                        listOPCDeviceServices.Add(opcServer);
                    }
                    else if (node.Attributes["ChannelName"] == null || node.Attributes["ChannelName"].Value == "")
                    {
                        opcServerEx = new DeviceServiceEx.Device.Server<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>>();
                        // An Ex server holds channels rather than groups. ServerIP is stored as
                        // RemoteIP, and no ChannelName is kept. Like the plain server, it is
                        // listed before its children are read.
                        opcServerEx.ListItems = new List<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>>();
                        if (node.Attributes["ServerIP"] != null)
                            opcServerEx.RemoteIP = node.Attributes["ServerIP"].Value;
                        if (node.Attributes["ServerName"] != null)
                            opcServerEx.ServerName = node.Attributes["ServerName"].Value;
                        if (node.Attributes["DefaultGroupIsActive"] != null)
                            opcServerEx.DefaultGroupIsActive = Convert.ToBoolean(node.Attributes["DefaultGroupIsActive"].Value);
                        if (node.Attributes["DefaultGroupDeadband"] != null)
                            opcServerEx.DefaultGroupDeadband = float.Parse(node.Attributes["DefaultGroupDeadband"].Value);
                        if (node.Attributes["DefaultGroupUpdateRate"] != null)
                            opcServerEx.DefaultGroupUpdateRate = Int32.Parse(node.Attributes["DefaultGroupUpdateRate"].Value);
                        if (node.Attributes["Name"] != null)
                            opcServerEx.Name = node.Attributes["Name"].Value;

                        listOPCDeviceServicesEx.Add(opcServerEx);
                    }


                    #region 读取OPCGroup

                    xmlNodeListOPCGroup = node.ChildNodes;
                    opcServerChannel = null;

                    // Children are dispatched by element name. OPCGroup children feed the plain
                    // server and OPCChannel children feed the Ex server. Children with any other
                    // name are skipped.
                    foreach (XmlNode node2 in xmlNodeListOPCGroup)
                    {
                        switch (node2.Name)
                        {
                            case "OPCGroup":

                                opcServerGroup = new OPCDeviceService.Device.Group();
                                opcServerGroup.listItems = new List<OPCDeviceService.Device.Item>();

                                // All group attributes are optional. bool.Parse accepts "True" or
                                // "False" in any letter case and throws FormatException for
                                // anything else, which ends parsing.
                                if (node2.Attributes["UpdateRate"] != null)
                                    opcServerGroup.UpdateRate = Int32.Parse(node2.Attributes["UpdateRate"].Value);
                                if (node2.Attributes["IsSubscribed"] != null)
                                    opcServerGroup.IsSubscribed = bool.Parse(node2.Attributes["IsSubscribed"].Value);
                                if (node2.Attributes["DataChange"] != null)
                                    opcServerGroup.DataChange = bool.Parse(node2.Attributes["DataChange"].Value);
                                if (node2.Attributes["Write"] != null)
                                    opcServerGroup.Write = bool.Parse(node2.Attributes["Write"].Value);
                                if (node2.Attributes["Read"] != null)
                                    opcServerGroup.Read = bool.Parse(node2.Attributes["Read"].Value);
                                if (node2.Attributes["TransactionID"] != null)
                                    opcServerGroup.TransactionID = Int32.Parse(node2.Attributes["TransactionID"].Value);
                                if (node2.Attributes["Name"] != null)
                                    opcServerGroup.Name = node2.Attributes["Name"].Value;

                                #region 读取OPCItem

                                xmlNodeListOPCList = node2.ChildNodes;

                                // Unlike groups under a channel, this loop does not check element
                                // names: every child of an OPCGroup becomes an Item, with only the
                                // attributes present being set.
                                foreach (XmlNode node3 in xmlNodeListOPCList)
                                {
                                    opcserverItem = new OPCDeviceService.Device.Item();

                                    if (node3.Attributes["ItemID"] != null)
                                        opcserverItem.ItemID = node3.Attributes["ItemID"].Value;

                                    if (node3.Attributes["ClientHandle"] != null)
                                        opcserverItem.ClientHandle = Int32.Parse(node3.Attributes["ClientHandle"].Value);

                                    if (node3.Attributes["ServerHandle"] != null)
                                        opcserverItem.ServerHandle = Int32.Parse(node3.Attributes["ServerHandle"].Value);

                                    if (node3.Attributes["DecimalDigit"] != null)
                                        opcserverItem.DecimalDigit = Int32.Parse(node3.Attributes["DecimalDigit"].Value);
                                    if (node3.Attributes["Byte"] != null)
                                        opcserverItem.Byte = Int32.Parse(node3.Attributes["Byte"].Value);
                                    if (node3.Attributes["Name"] != null)
                                        opcserverItem.Name = node3.Attributes["Name"].Value;
                                    if (node3.Attributes["Type"] != null)
                                        opcserverItem.Type = node3.Attributes["Type"].Value;

                                    opcServerGroup.listItems.Add(opcserverItem);
                                }

                                // A group under an empty-ChannelName node is still parsed, but
                                // it joins no server.
                                if (opcServer != null)
                                {
                                    opcServer.listGroups.Add(opcServerGroup);
                                }
                                #endregion

                                break;

                            case "OPCChannel":
                                // A fresh channel is built for each OPCChannel element, so groups
                                // never carry over from a previous channel.
                                opcServerChannel = new DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>();
                                opcServerChannel.ListItems = new List<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>();
                                if (node2.Attributes["LineNo"] != null)
                                    opcServerChannel.LineNo = node2.Attributes["LineNo"].Value;
                                if (node2.Attributes["Name"] != null)
                                    opcServerChannel.Name = node2.Attributes["Name"].Value;

                                // The channel is attached before its groups are read, so it is
                                // kept even when it has no OPCGroup children; under a node with a
                                // ChannelName it joins no server.
                                if (opcServerEx != null)
                                    opcServerEx.ListItems.Add(opcServerChannel);

                                #region 读取OPCItem

                                xmlNodeListOPCChannel = node2.ChildNodes;
                                // Reset per channel, so the group variable only refers to a group
                                // read under the current channel.
                                opcServerChannelGroup = null;

                                foreach (XmlNode node3 in xmlNodeListOPCChannel)
                                {
                                    switch (node3.Name)
                                    {
                                        // Only OPCGroup children of a channel are read; children
                                        // with other names are skipped.
                                        case "OPCGroup":

                                            opcServerChannelGroup = new DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>();
                                            opcServerChannelGroup.ListItems = new List<DeviceServiceEx.Device.Item>();

                                            if (node3.Attributes["UpdateRate"] != null)
                                                opcServerChannelGroup.UpdateRate = Int32.Parse(node3.Attributes["UpdateRate"].Value);
                                            if (node3.Attributes["IsSubscribed"] != null)
                                                opcServerChannelGroup.IsSubscribed = bool.Parse(node3.Attributes["IsSubscribed"].Value);
                                            if (node3.Attributes["DataChange"] != null)
                                                opcServerChannelGroup.DataChange = bool.Parse(node3.Attributes["DataChange"].Value);
                                            if (node3.Attributes["Write"] != null)
                                                opcServerChannelGroup.Write = bool.Parse(node3.Attributes["Write"].Value);
                                            if (node3.Attributes["Read"] != null)
                                                opcServerChannelGroup.Read = bool.Parse(node3.Attributes["Read"].Value);
                                            if (node3.Attributes["TransactionID"] != null)
                                                opcServerChannelGroup.TransactionID = Int32.Parse(node3.Attributes["TransactionID"].Value);
                                            if (node3.Attributes["Name"] != null)
                                                opcServerChannelGroup.Name = node3.Attributes["Name"].Value;
                                            // The group joins the channel only under an Ex server.
                                            // Under a node with a ChannelName, the channel itself
                                            // belongs to no server, so the group and its items are
                                            // read and then discarded.
                                            if (opcServerEx != null)
                                            {
                                                opcServerChannel.ListItems.Add(opcServerChannelGroup);
                                            }

                                            #region 读取OPCItem

                                            xmlNodeListOPCChannelItem = node3.ChildNodes;
                                            // Reset per group; each OPCItem below gets its own new
                                            // object.
                                            opcServerChannelItem = null;

                                            foreach (XmlNode node4 in xmlNodeListOPCChannelItem)
                                            {
                                                switch (node4.Name)
                                                {
                                                    // Only OPCItem children become items. All their
                                                    // attributes are optional, so an element with none
                                                    // of them still adds an item with default values.
                                                    case "OPCItem":
                                                        opcServerChannelItem = new DeviceServiceEx.Device.Item();

                                                        if (node4.Attributes["ItemID"] != null)
                                                            opcServerChannelItem.ItemID = node4.Attributes["ItemID"].Value;
                                                        if (node4.Attributes["ClientHandle"] != null)
                                                            opcServerChannelItem.ClientHandle = Int32.Parse(node4.Attributes["ClientHandle"].Value);
                                                        if (node4.Attributes["ServerHandle"] != null)
                                                            opcServerChannelItem.ServerHandle = Int32.Parse(node4.Attributes["ServerHandle"].Value);
                                                        if (node4.Attributes["DecimalDigit"] != null)
                                                            opcServerChannelItem.DecimalDigit = Int32.Parse(node4.Attributes["DecimalDigit"].Value);
                                                        if (node4.Attributes["Byte"] != null)
                                                            opcServerChannelItem.Byte = Int32.Parse(node4.Attributes["Byte"].Value);
                                                        if (node4.Attributes["Name"] != null)
                                                            opcServerChannelItem.Name = node4.Attributes["Name"].Value;
                                                        if (node4.Attributes["Type"] != null)
                                                            opcServerChannelItem.Type = node4.Attributes["Type"].Value;

                                                        opcServerChannelGroup.ListItems.Add(opcServerChannelItem);

                                                        break;
                                                }
                                            }

                                            #endregion

                                            break;
                                    }
                                }
                                #endregion
                                break;
                        }
                        #endregion
                    }
                }
                #endregion

                #region Van读取

                // Every VanService element becomes a device, with no branching on attributes. The
                // device is listed before its channels are read, each channel before its groups,
                // and each group before its items, so an error leaves a partial tree in place.
                DriverServiceEx.Device.Device<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>> vandevice = null;

                foreach (XmlNode node in nodeListVan)
                {
                    vandevice = new DriverServiceEx.Device.Device<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>>();
                    vandevice.ListItems = new List<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>>();
                    if (node.Attributes["ServerIP"] != null)
                        vandevice.RemoteIP = node.Attributes["ServerIP"].Value;
                    if (node.Attributes["ServerPort"] != null)
                        vandevice.RemotePort = int.Parse(node.Attributes["ServerPort"].Value);
                    if (node.Attributes["Name"] != null)
                    {
                        vandevice.Name = node.Attributes["Name"].Value;
                    }

                    listVanDeviceServicesEx.Add(vandevice);

                    #region 读取VanChannel,注意Van驱动是自动生成树桩处理的，所以OPCMode是只读性质的

                    XmlNodeList xmlNodeListVanChannel = node.ChildNodes;
                    DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>> vanChannel = null;

                    // Here no element names are checked: every child of a VanService is a channel,
                    // every child of a channel is a group, and every child of a group is an item.
                    foreach (XmlNode node1 in xmlNodeListVanChannel)
                    {
                        vanChannel = new DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>();
                        vanChannel.ListItems = new List<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>();
                        if (node1.Attributes["LineNo"] != null)
                            vanChannel.LineNo = node1.Attributes["LineNo"].Value;
                        if (node1.Attributes["Name"] != null)
                            vanChannel.Name = node1.Attributes["Name"].Value;

                        vandevice.ListItems.Add(vanChannel);
                        #region 读取DevicGroup

                        XmlNodeList xmlNlVanGroup = node1.ChildNodes;
                        DriverServiceEx.Device.Group<DriverServiceEx.Device.Item> vanGroup = null;
                        foreach (XmlNode node2 in xmlNlVanGroup)
                        {
                            vanGroup = new DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>();
                            vanGroup.ListItems = new List<DriverServiceEx.Device.Item>();

                            if (node2.Attributes["UpdateRate"] != null)
                                vanGroup.UpdateRate = Int32.Parse(node2.Attributes["UpdateRate"].Value);//更新速率
                            if (node2.Attributes["DataChange"] != null)
                                vanGroup.DataChange = bool.Parse(node2.Attributes["DataChange"].Value);
                            if (node2.Attributes["Write"] != null)
                                vanGroup.Write = bool.Parse(node2.Attributes["Write"].Value);
                            if (node2.Attributes["Read"] != null)
                                vanGroup.Read = bool.Parse(node2.Attributes["Read"].Value);
                            // TransactionID is optional in this parser, so a group without it
                            // keeps the default value.
                            if (node2.Attributes["TransactionID"] != null)//是否同步连续，文档显示：每个group都需要设置，否则读取客户端数据失败，服务器异常
                                vanGroup.TransactionID = Int32.Parse(node2.Attributes["TransactionID"].Value);
                            if (node2.Attributes["Name"] != null)
                                vanGroup.Name = node2.Attributes["Name"].Value;

                            vanChannel.ListItems.Add(vanGroup);

                            #region 读取VanItem,文档显示：变量相对路径配置,由通道名、设备名域项名组成，用点分隔。

                            XmlNodeList xmlNlVanItem = node2.ChildNodes;
                            DriverServiceEx.Device.Item vanItem = null;

                            foreach (XmlNode node3 in xmlNlVanItem)
                            {
                                vanItem = new DriverServiceEx.Device.Item();
                                // The stored path is the channel Name, a dot and the item's Path,
                                // e.g. channel "Line1" with Path "W1.Value" gives
                                // "Line1.W1.Value". Without a Path attribute, the item's Path
                                // stays unset.
                                if (node3.Attributes["Path"] != null)
                                    vanItem.Path = vanChannel.Name + "." + node3.Attributes["Path"].Value;//ItemID=Path
                                if (node3.Attributes["ClientHandle"] != null)
                                    vanItem.ClientHandle = Int32.Parse(node3.Attributes["ClientHandle"].Value);//文档没说,估计是自动生成
                                if (node3.Attributes["ServerHandle"] != null)
                                    vanItem.ServerHandle = Int32.Parse(node3.Attributes["ServerHandle"].Value);//文档没说,估计是自动生成
                                if (node3.Attributes["DecimalDigit"] != null)
                                    vanItem.DecimalDigit = Int32.Parse(node3.Attributes["DecimalDigit"].Value);
                                if (node3.Attributes["Byte"] != null)
                                    vanItem.Byte = Int32.Parse(node3.Attributes["Byte"].Value);
                                if (node3.Attributes["Name"] != null)
                                    vanItem.Name = node3.Attributes["Name"].Value;
                                if (node3.Attributes["Type"] != null)
                                    vanItem.Type = node3.Attributes["Type"].Value;

                                vanGroup.ListItems.Add(vanItem);
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                }
                #endregion

            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// 初始化字库
        /// </summary>
        private static void InitDeviceWordCode()
        {
            try
            {
                // Two lists come from the word bank: a flat list of codes with language code and
                // text, and a list of groups whose entries carry a code and a control name.
                B_WordBank wordBank = new B_WordBank();

                ListWordCodeModels = wordBank.GetWordCodeDetail();

                List<WordCodeGroupModel> listWordCodeGroupModelsFromConfig = wordBank.GetWordCodeGroupDetail();

                WordCodeGroupModel wordCodeGroupModel;

                WordCodeModel wordCodeModel;

                // For each configured group, a new group with the same name is built. For each
                // code in it, one entry is added per flat-list entry with an equal Code, taking
                // ControlName from the group and the language fields from the flat list. For
                // example, code "C1" with ControlName "btnOk" and two flat "C1" rows in different
                // languages yields two entries; a code with no match yields none.
                foreach (WordCodeGroupModel groupModelFromConfig in listWordCodeGroupModelsFromConfig)
                {
                    wordCodeGroupModel = new WordCodeGroupModel();

                    wordCodeGroupModel.ListWordCodeModels = new List<WordCodeModel>();

                    wordCodeGroupModel.GroupName = groupModelFromConfig.GroupName;

                    foreach (WordCodeModel model in groupModelFromConfig.ListWordCodeModels)
                    {
                        foreach (var item in ListWordCodeModels)
                        {
                            // A new object is created for every flat-list entry compared, but only
                            // matching ones are filled and added; entries follow group order, then
                            // flat-list order.
                            wordCodeModel = new WordCodeModel();

                            if (model.Code == item.Code)
                            {
                                wordCodeModel.Code = model.Code;
                                wordCodeModel.ControlName = model.ControlName;
                                wordCodeModel.LanguageCode = item.LanguageCode;
                                wordCodeModel.LanguageText = item.LanguageText;

                                wordCodeGroupModel.ListWordCodeModels.Add(wordCodeModel);
                            }

                        }
                    }

                    // The group is added even when none of its codes matched, leaving it with an
                    // empty list.
                    listWordCodeGroupModels.Add(wordCodeGroupModel);
                }
            }
            catch (Exception ex)
            {
                // After a failure, ListWordCodeModels may already be replaced, and
                // listWordCodeGroupModels keeps the groups added before the error.
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }

        }


    }

    /// <summary>
    /// 子系统通讯设备
    /// </summary>
    public class SubsystemSetting
    {
        /// <summary>
        /// Van子系统通信服务器
        /// </summary>
        public static DriverServiceEx.ISubServer ISubServer;
        /// <summary>
        /// 设备通讯模块
        /// </summary>
        public static DriverServiceEx.Device.Device<DriverServiceEx.Device.Channel<DriverServiceEx.Device.Group<DriverServiceEx.Device.Item>>> IDeviceService;

        /// <summary>
        /// 构造函数
        /// </summary>
        static SubsystemSetting()
        {
            try
            {
                //子系统通讯服务器,获取设备服务器
                IDeviceService = LoadDeviceXml.listVanDeviceServicesEx.Where(n => n.Name == "FXDeviceAWS").FirstOrDefault();

                // When the device is found, the RemoteIP and RemotePort read from the XML are
                // overwritten with fixed values; any ServerIP or ServerPort set in the file has no
                // effect on them.
                if (IDeviceService != null)
                {
                    IDeviceService.RemoteIP = "192.168.99.111";
                    IDeviceService.RemotePort = 1280;
                }
                //子系统通讯服务器
                ISubServer = new SubVanEx.Server();
                //Vansystem服务
                ISubServer.Connect("127.0.0.1");
            }
            catch (Exception ex)
            {
                // If construction throws, ISubServer stays null; if Connect throws, ISubServer is
                // already assigned but the connect did not complete.
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

    }

    /// <summary>
    /// OPC服务器配置参数
    /// </summary>
    public class OPCSystemSetting
    {
        //设备通讯服务器
        public static DeviceServiceEx.IOPCServer IOPCServer;
        //weigh1服务器,程序启动过程中用来连接的服务器信息对象配置文件
        public static DeviceServiceEx.Device.Server<DeviceServiceEx.Device.Channel<DeviceServiceEx.Device.Group<DeviceServiceEx.Device.Item>>> IDeviceService;

        /// <summary>
        /// 构造函数
        /// </summary>
        static OPCSystemSetting()
        {
            try
            {
                //获取设备服务器配置
                IDeviceService = LoadDeviceXml.listOPCDeviceServicesEx.Where(n => n.Name == "Scale01").FirstOrDefault();

                IOPCServer = new DeviceOpcNetEx.Server();
                //进程启动初始化，绑定OPC事件
                IOPCServer.ServerShutDown += new DeviceServiceEx.NetWork.ReceiveEvent.ServerShutDownArgs(IOPCServer_ServerShutDown);
                //连接远程opc服务器
                bool bSuccess = IOPCServer.ConnectRemoteServer(IDeviceService);

                // A failed connect only shows a message. Nothing is thrown or retried, and
                // IOPCServer stays assigned to the unconnected server.
                if (!bSuccess)
                {
                    System.Windows.MessageBox.Show("OPC Server is shutting down,Please restart your program");

                }


            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Ignores Reason and shows the same message as a failed connect; any exception from
        /// showing it is logged, not passed back to the event source.
        /// </summary>
        static void IOPCServer_ServerShutDown(string Reason)
        {
            try
            {
                System.Windows.MessageBox.Show("OPC Server is shutting down,Please restart your program");
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 断开服务器
        /// </summary>
        public static void DisConnectServer()
        {
            // Calling this on an untouched class first runs the static constructor, which connects
            // before this disconnects. The null check covers a static constructor that failed
            // before IOPCServer was assigned.
            try
            {
                //断开连接OPC远程服务器
                if (IOPCServer != null)
                {
                    IOPCServer.DisConnectRemoteServer();
                }
            }
            catch (Exception ex)
            {
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }
    }

}
