/*
 * Tests saving and restoring the PLC's abnormal-repair points through an INI file. Each save puts
 * fresh values on every point of groups M, D, R and T and then runs the save chain. The tests
 * check the INI contents, the restored points, and the recovery signal that writes the saved R
 * handle 19 to Repair 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Xunit;

namespace CustomScale.Tests
{
    public class RepairTests
    {
        private static readonly string Ini = AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini";

        /// <summary>
        /// Point count per group, with handles running from 1 to the count.
        /// </summary>
        private static readonly Dictionary<string, int> Sizes = new Dictionary<string, int> { { "M", 16 }, { "D", 14 }, { "R", 19 }, { "T", 1 } };

        private static int round;

        /// <summary>
        /// The PLC's fault points of the latest save: M handle h is on when h + round is even,
        /// D/R/T hold round * 1000 + 100/200/300 + h, so no two saves of a run put the same values.
        /// </summary>
        private static object Saved(string group, int handle)
        {
            // With round 2, D handle 3 gives 2103, and M handle 1 is off because 1 + 2 is odd.
            return group == "M" ? (object)((handle + round) % 2 == 0) : round * 1000 + (group == "D" ? 100 : group == "R" ? 200 : 300) + handle;
        }

        private static void SetPoints(Func<string, int, object> value)
        {
            foreach (var group in Sizes)
                for (int h = 1; h <= group.Value; h++)
                    PLC.Set("AbnormalRepair_" + group.Key, h, value(group.Key, h));
        }

        /// <summary>
        /// Collects the progress reports raised after start and stops at four or at the first
        /// 15-second gap. It unsubscribes afterwards so later tests see no stray steps; a short
        /// list fails the caller's comparison.
        /// </summary>
        private static List<KeyValuePair<bool, int>> RunChain(Action start)
        {
            BlockingCollection<KeyValuePair<bool, int>> steps = new BlockingCollection<KeyValuePair<bool, int>>();
            CustomScale.Business.CustomScale.VanScale.RepairStateProcessChangeEventArgs handler = (SR, Process) => steps.Add(new KeyValuePair<bool, int>(SR, Process));
            PLC.Scale.RepairStateProcessChange += handler;
            start();
            List<KeyValuePair<bool, int>> result = new List<KeyValuePair<bool, int>>();
            KeyValuePair<bool, int> step;
            while (result.Count < 4 && steps.TryTake(out step, 15000))
                result.Add(step);
            PLC.Scale.RepairStateProcessChange -= handler;
            return result;
        }

        private static List<KeyValuePair<bool, int>> Save()
        {
            round++;
            SetPoints(Saved);
            return RunChain(() => PLC.Scale.ReadAbnormalRepair("M"));
        }

        [Fact]
        public void SaveWritesEveryGroupToTheIni()
        {
            // A save reports steps 1 to 4 with the flag true, and the INI stores M points as 1 or
            // 0.
            Assert.Equal(Enumerable.Range(1, 4).Select(p => new KeyValuePair<bool, int>(true, p)), Save());
            Assert.Equal(Convert.ToInt32(Saved("M", 1)).ToString(), INIHelper.Read("M", "1", Ini));
            Assert.Equal(Convert.ToInt32(Saved("M", 16)).ToString(), INIHelper.Read("M", "16", Ini));
            Assert.Equal(Saved("D", 14).ToString(), INIHelper.Read("D", "14", Ini));
            Assert.Equal(Saved("R", 19).ToString(), INIHelper.Read("R", "19", Ini));
            Assert.Equal(Saved("T", 1).ToString(), INIHelper.Read("T", "1", Ini));
        }

        [Fact]
        public void RestoreWritesTheSavedPointsBack()
        {
            Save();
            // Every point is moved off its saved value, with M inverted and the rest zeroed, so
            // the reads below prove the restore.
            SetPoints((group, handle) => group == "M" ? (object)!(bool)Saved(group, handle) : 0);

            // A restore reports the same four steps but with the flag false.
            Assert.Equal(Enumerable.Range(1, 4).Select(p => new KeyValuePair<bool, int>(false, p)), RunChain(() => PLC.Scale.WriteAbnormalRepair("M")));
            foreach (var group in Sizes)
            {
                // R300 (handle 19) is not part of the restore.
                for (int h = 1; h <= Math.Min(group.Value, 18); h++)
                {
                    var point = PLC.Read("AbnormalRepair_" + group.Key, h);
                    Assert.Equal(Convert.ToDouble(Saved(group.Key, h)), group.Key == "M" ? (point.BooleanValue ? 1 : 0) : point.DecimalValue);
                }
            }
        }

        [Fact]
        public void RecoverySignalWritesTheSavedR300()
        {
            // A signal before any save finds no R300 and must not leave the busy flag set.
            File.Delete(Ini);
            PLC.Scale.RepairSignal(true);
            Save();
            foreach (bool signal in new[] { true, false })
            {
                // The second signal goes through only if the first write cleared the busy flag.
                TaskCompletionSource<bool> state = new TaskCompletionSource<bool>();
                // Repair 1 starts on the opposite value, so the read afterwards shows that this
                // signal wrote it.
                PLC.Set("Repair", 1, signal ? 0 : 1);
                // A new handler is added on each pass and left attached, and each one completes
                // only its own source.
                PLC.Scale.RepairStateChange += State => state.TrySetResult(State);
                PLC.Scale.RepairSignal(signal);
                // The state change reports true for both the on signal and the off signal.
                Assert.True(PLC.Wait(state));
                // false takes the signal off.
                Assert.Equal(signal ? Convert.ToDouble(Saved("R", 19)) : 0, PLC.Read("Repair", 1).DecimalValue);
            }
        }
    }
}
