/*
 * Plays the PLC side of formula downloads. One test raises the download request, checks that the
 * PC handshake follows, and then releases it. The other writes a two-floor formula once the
 * request is off. It checks every floor's 29 points and the completion flag at handle 59, and also
 * covers null and failing input.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CustomScale.Business.CustomModel;
using Xunit;

namespace CustomScale.Tests
{
    public class FormulaTests
    {
        [Fact]
        public void PlcFormulaRequestIsAnsweredAndReleased()
        {
            TaskCompletionSource<bool> received = new TaskCompletionSource<bool>();
            PLC.Scale.FormulaReceiveONComplete += () => received.TrySetResult(true);

            PLC.Set("FormulaDownLoad", 1, true);
            PLC.Wait(received);
            Assert.True(PLC.Read("FormulaDownLoad", 2).BooleanValue);

            PLC.Scale.FormulaPCHandShake(false);
            Assert.False(PLC.Read("FormulaDownLoad", 2).BooleanValue);
            // Dropping the request again leaves FormulaDownLoad 1 off for the other formula test.
            PLC.Set("FormulaDownLoad", 1, false);
        }

        [Fact]
        public void FormulaIsWrittenOnceThePlcRequestIsOff()
        {
            TaskCompletionSource<bool> requestOff = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> written = new TaskCompletionSource<bool>();
            PLC.Scale.FormulaRequestComplete += () => requestOff.TrySetResult(true);
            PLC.Scale.FormulaAutoWriteComplete += () => written.TrySetResult(true);
            // Clearing the completion flag first means the final check proves that this run set
            // it.
            PLC.Set("Formula", 59, false);

            PLC.Set("FormulaDownLoad", 1, false);
            PLC.Scale.GetFormulaPLCRepuest();
            PLC.Wait(requestOff);

            // A null formula writes nothing.
            PLC.Scale.FormulaWrite(null, 1);
            // A skipped write raises no event, so the test waits 1.5 s and then checks that
            // neither the event nor the flag appeared.
            Thread.Sleep(1500);
            Assert.False(written.Task.IsCompleted);
            Assert.False(PLC.Read("Formula", 59).BooleanValue);

            // A write that fails on the way is reported as a failed download.
            TaskCompletionSource<bool> failed = new TaskCompletionSource<bool>();
            // Handlers added to the shared scale are never removed, and TrySetResult keeps later
            // reports from throwing.
            PLC.Scale.FormulaPDConnectionComplete += value => failed.TrySetResult(value);
            PLC.Scale.FormulaWrite(new List<FormulaDetailModel> { null }, 1);
            Assert.False(PLC.Wait(failed));

            List<FormulaDetailModel> formula = new List<FormulaDetailModel> { Floor(1), Floor(2) };
            PLC.Scale.FormulaWrite(formula, 1);
            PLC.Wait(written);

            foreach (FormulaDetailModel floor in formula)
            {
                // Each floor takes 29 handles: floor 1 uses 1 to 29 and floor 2 uses 30 to 58,
                // with the manual flag in the last one.
                int first = (floor.FloorNum - 1) * 29 + 1;
                for (int i = 0; i < 28; i++)
                    Assert.Equal(floor.FloorNum * 100 + Offset(i), PLC.Read("Formula", first + i).DecimalValue);
                // ManualMeasuringFlag 1 sets every floor to manual weighing.
                Assert.Equal(1, PLC.Read("Formula", first + 28).DecimalValue);
            }
            Assert.True(PLC.Read("Formula", 59).BooleanValue);
        }

        /// <summary>
        /// The PLC fields in order (Name ... WeightPercent) hold floor * 100 plus these values;
        /// OutShortTimeEnd repeats OutShortTime.
        /// </summary>
        private static int Offset(int field)
        {
            // Fields 0 to 5 map to +1 to +6, and later fields map to their own index; for example,
            // floor 2 field 6 (handle 36) holds 206, the same value as field 5.
            return field <= 5 ? field + 1 : field;
        }

        private static FormulaDetailModel Floor(int floor)
        {
            // Every field of floor f holds f * 100 plus its own offset, so a value read back shows
            // both the floor and the field. ManualMeasuring 0 differs from the 1 that the write
            // puts in the flag slot.
            int n = floor * 100;
            return new FormulaDetailModel
            {
                FloorNum = floor, FormulaName = (n + 1).ToString(), FormulaNo = (n + 2).ToString(), BucketName = (n + 3).ToString(), BucketNo = (n + 4).ToString(),
                TareModel = n + 5, OutShortTime = n + 6, Standard = n + 7, PlusTolerance = n + 8, NegativeTolerance = n + 9, EarlyWarning = n + 10,
                HFFlow = n + 11, IFFFlow = n + 12, LFFLow = n + 13, ELFFlow = n + 14, HFNumber = n + 15, IFFNumber = n + 16, LFNumber = n + 17, ELFNumber = n + 18,
                AutoExclude = n + 19, EmptyNumber = n + 20, DustRemoval = n + 21, DedustTime = n + 22, VibrationChoose = n + 23,
                DynamicAdjustment = n + 24, AddTolerance = n + 25, SubtractTolerance = n + 26, WeightPercent = n + 27, ManualMeasuring = 0
            };
        }
    }
}
