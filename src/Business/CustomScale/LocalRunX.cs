/*
 * Keeps one cached set of PLC point values read from AbnormalRepair.ini and rebuilds it whenever
 * the file's last-write time differs from the one seen at the last build. The constructor walks
 * every point group whose name starts with AbnormalRepair_, uses the rest of the name as the INI
 * section, reads each point's value keyed by its ClientHandle, and stores it under the point's
 * Name in that section's dictionary. GetInstance does its check and rebuild under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using CustomScale.Business.Common.SystemManage.SystemClass;
using DriverServiceEx.Device;

namespace CustomScale.Business.CustomScale
{
    /// <summary>
    /// 保存的PLC异常点位值：读取AbnormalRepair.ini（按ClientHandle保存），文件修改后再次使用时重新读取，
    /// 按AbnormalRepair_M/_D/_R/_T组中该ClientHandle点位的Name存放
    /// </summary>
    public class LocalRunX
    {
        private static LocalRunX instance;

        private static readonly object locker = new object();

        /// <summary>
        /// 读取时AbnormalRepair.ini的最后修改时间
        /// </summary>
        private static DateTime readTime;

        /// <summary>
        /// 主菜单点位（开关量）
        /// </summary>
        public Dictionary<string, bool> DicWeightM = new Dictionary<string, bool>();
        /// <summary>
        /// 诊断菜单点位
        /// </summary>
        public Dictionary<string, double> DicWeightD = new Dictionary<string, double>();
        /// <summary>
        /// 运行菜单点位
        /// </summary>
        public Dictionary<string, double> DicWeightR = new Dictionary<string, double>();
        /// <summary>
        /// 测试菜单点位
        /// </summary>
        public Dictionary<string, double> DicWeightT = new Dictionary<string, double>();

        public static LocalRunX GetInstance()
        {
            lock (locker)
            {
                DateTime writeTime = File.GetLastWriteTime(AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini");
                // Example: after the file is edited, its new write time no longer equals readTime,
                // so a fresh instance replaces the old one; callers still holding the old
                // reference keep the old values.
                if (instance == null || writeTime != readTime)
                {
                    readTime = writeTime;
                    instance = new LocalRunX();
                }
                return instance;
            }
        }

        private LocalRunX()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "AbnormalRepair.ini";
                foreach (Group<Item> group in SubsystemSetting.IDeviceService.ListItems.SelectMany(c => c.ListItems).Where(g => g.Name.StartsWith("AbnormalRepair_")))
                {
                    string section = group.Name.Substring("AbnormalRepair_".Length);
                    foreach (Item item in group.ListItems)
                    {
                        string value = INIHelper.Read(section, item.ClientHandle.ToString(), path);
                        // Points with no stored value are skipped and stay out of the
                        // dictionaries.
                        if (value == string.Empty)
                            continue;
                        switch (section)
                        {
                            case "M":
                                // Only the exact text 1 counts as true; any other non-empty value
                                // stores false.
                                DicWeightM[item.Name] = value == "1";
                                break;
                            case "D":
                                DicWeightD[item.Name] = double.Parse(value);
                                break;
                            case "R":
                                DicWeightR[item.Name] = double.Parse(value);
                                break;
                            // Any section other than M, D or R, not just T, lands in DicWeightT.
                            default:
                                DicWeightT[item.Name] = double.Parse(value);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure stops all remaining reads; entries stored before it stay
                // in the new instance.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomScale);
            }
        }
    }
}
