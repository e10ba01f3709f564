using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CustomScale.Business.Common.SystemManage.SystemClass;
using CustomScale.Business.CustomScale;
using DriverServiceEx;
using DriverServiceEx.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomScale.Tests
{
    /// <summary>
    /// One VanScale on the Van stand-in for the whole run, as the start makes one; the tests act
    /// as the PLC through the stand-in's SetPLCValue and read its memory through a group.
    /// </summary>
    public static class PLC
    {
        public static readonly VanScale Scale;

        public static readonly BlockingCollection<bool> Connections = new BlockingCollection<bool>();

        static PLC()
        {
            Scale = new VanScale(new SystemSetting { ScaleNum = 12 });
            Scale.ConnectionComplete += value => Connections.Add(value);
            // The loaders run on background workers; the calibration one is the last started.
            SpinWait.SpinUntil(() => Scale.IPLCRepuestHandshakeAutoCheck != null, 10000);
            Thread.Sleep(500);
        }

        public static Channel<Group<Item>> Channel
        {
            get { return SubsystemSetting.IDeviceService.ListItems.Single(); }
        }

        public static Item Point(string group, int clientHandle)
        {
            return Channel.ListItems.Single(g => g.Name == group).ListItems.Single(i => i.ClientHandle == clientHandle);
        }

        public static void Set(string group, int clientHandle, object value)
        {
            ((SubVanEx.Server)SubsystemSetting.ISubServer).SetPLCValue(Point(group, clientHandle).Path, value);
        }

        public static Item Read(string group, int clientHandle)
        {
            TaskCompletionSource<Item[]> read = new TaskCompletionSource<Item[]>();
            ISubGroup subGroup = SubsystemSetting.ISubServer.CreateGroup(Channel, group);
            subGroup.AsyncReadComplete += (values, handle) => read.TrySetResult(values);
            subGroup.AsyncRead(new[] { Point(group, clientHandle) }, 0);
            return Wait(read)[0];
        }

        public static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(15000), "timed out");
            return done.Task.Result;
        }
    }
}
