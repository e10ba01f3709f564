/*
 * Drives a full hopper calibration against the shared scale. It first writes the manual
 * calibration values and reads them back from the AutoCheck group. It then plays the PLC: it posts
 * a weight and a scale number and raises AutoCheckRun 1. Finally it checks that the scale reports
 * the weighing and keeps AutoCheckRun 2 on until the PLC drops its request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace CustomScale.Tests
{
    public class CalibrationTests
    {
        [Fact]
        public void HopperCalibrationRunsThroughTheHandshakeToTheWeight()
        {
            var scale = PLC.Scale;
            // Each awaited event gets its own completion source, and TrySetResult keeps a repeated
            // event from throwing.
            TaskCompletionSource<bool> run = new TaskCompletionSource<bool>();
            TaskCompletionSource<KeyValuePair<int, double>> weighed = new TaskCompletionSource<KeyValuePair<int, double>>();
            TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
            scale.EPCCalibrationRunComplete += () => run.TrySetResult(true);
            scale.EPCCalibrationScaleHandShakeOffComplete += () => closed.TrySetResult(true);
            // Joined as the start joins VanScale to the window; the window's RecordCalibrationData
            // is recorded here.
            scale.EPCCalibrationScaleHandShakeOnComplete += scale.MGetCalibrationScaleNo;
            scale.EPCCalibrationScaleComplete += (ScaleNo, Weight) =>
            {
                weighed.TrySetResult(new KeyValuePair<int, double>(ScaleNo, Weight));
                scale.MGetPLCRepuestHandshakeCalibrationScaleRequestOFF();
            };

            // Key 1 goes in as a switch and is read back as a boolean, while keys 2 and 4 go in as
            // numbers, as the three asserts below check.
            scale.MManualCalibrationWrite(new Dictionary<int, double> { { 1, 1 }, { 2, 3 }, { 4, 50 } });
            PLC.Wait(run);
            Assert.True(PLC.Read("AutoCheck", 1).BooleanValue);
            Assert.Equal(3, PLC.Read("AutoCheck", 2).DecimalValue);
            Assert.Equal(50, PLC.Read("AutoCheck", 4).DecimalValue);

            // The PLC weighs hopper 3 (raw 5012 with two decimal digits) and raises its request.
            PLC.Set("AutoCheck", 3, 5012);
            PLC.Set("AutoCheck", 5, 3);
            PLC.Set("AutoCheckRun", 1, true);
            KeyValuePair<int, double> result = PLC.Wait(weighed);
            Assert.Equal(3, result.Key);
            Assert.Equal(50.12, result.Value, 6);
            Assert.True(PLC.Read("AutoCheckRun", 2).BooleanValue);

            PLC.Set("AutoCheckRun", 1, false);
            PLC.Wait(closed);
            Assert.False(PLC.Read("AutoCheckRun", 2).BooleanValue);
        }
    }
}
