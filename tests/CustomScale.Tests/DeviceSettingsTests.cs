/*
 * Checks what the settings loader built: the device, channel and item tree, where OPC servers
 * without a channel name end up, and the word bank. It then reloads the settings from a rewritten
 * file through the private InitDeviceSetting, and afterwards puts back both the file and the
 * shared lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CustomScale.Business.Common.SystemManage.SystemClass;
using Xunit;

namespace CustomScale.Tests
{
    public class DeviceSettingsTests
    {
        [Fact]
        public void DeviceSettingsAndWordBankLoad()
        {
            var device = LoadDeviceXml.listVanDeviceServicesEx.Single(d => d.Name == "FXDeviceAWS");
            var channel = device.ListItems.Single(c => c.DriverIdentifier == "ServiceOPCNetDA.PLC.OPCNetDevice1.OPCNetDevice1");
            var weight = channel.ListItems.Single(g => g.Name == "AutoCheck").ListItems.Single(i => i.ClientHandle == 3);
            Assert.Equal(channel.Name + ".D202", weight.Path);
            Assert.Equal(2, weight.DecimalDigit);
            // The 59 Formula points cover the two 29-point floors (handles 1 to 58) and the
            // completion flag at handle 59 that FormulaTests writes.
            Assert.Equal(59, channel.ListItems.Single(g => g.Name == "Formula").ListItems.Count);

            // An OPCServer with an empty ChannelName goes to the Ex list only.
            Assert.Equal("Scale01", LoadDeviceXml.listOPCDeviceServicesEx.Single().Name);
            Assert.Empty(LoadDeviceXml.listOPCDeviceServices);

            // The group gives the control name, the flat word list the text.
            var words = LoadDeviceXml.listWordCodeGroupModels.Single(g => g.GroupName == "ManualMode_AutoCheck").ListWordCodeModels;
            var word = words.Single(w => w.Code == "A0027");
            Assert.Equal("tbBucketWeight", word.ControlName);
            Assert.Equal("请输入正确的{0}", word.LanguageText);
            // The group holds three codes, and each code's text comes through unchanged, {0}
            // placeholder included.
            Assert.Equal(3, words.Count);
        }

        [Fact]
        public void OPCServerWithoutChannelNameDoesNotStopTheLoad()
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + "DeviceSettingsTest.xml";
            string settings = File.ReadAllText(file);
            // This is checked before the file is overwritten, so the earlier load is known to have
            // come from the original settings.
            Assert.NotEmpty(LoadDeviceXml.listVanDeviceServicesEx);
            try
            {
                // The settings are read again from a file whose OPCServer has no ChannelName.
                File.WriteAllText(file, "<Devices><OPCServer Name=\"NoChannel\" /><VanService Name=\"AfterNoChannel\" /></Devices>");
                // GetMethod returns null if the method is renamed or made public, and Invoke then
                // throws; an exception inside the loader arrives wrapped in a
                // TargetInvocationException.
                typeof(LoadDeviceXml).GetMethod("InitDeviceSetting", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Assert.Contains(LoadDeviceXml.listOPCDeviceServicesEx, s => s.Name == "NoChannel");
                // The VanService that follows the bad OPCServer still loads, which shows the
                // missing ChannelName did not end the read.
                Assert.Contains(LoadDeviceXml.listVanDeviceServicesEx, d => d.Name == "AfterNoChannel");
            }
            finally
            {
                File.WriteAllText(file, settings);
                LoadDeviceXml.listOPCDeviceServicesEx.RemoveAll(s => s.Name == "NoChannel");
                LoadDeviceXml.listVanDeviceServicesEx.RemoveAll(d => d.Name == "AfterNoChannel");
            }
        }
    }
}
