/*
 * Declares the callback signatures nested in VanScale, each returning void: parameterless
 * notifications, a single bool state, a scale number with its weight, or int-keyed dictionaries of
 * double or bool values, optionally tagged with a system-setting type, manual measuring signal or
 * string tag.
 */
using System.Collections.Generic;

using Common;
using CustomScale.Business.Common.SystemManage;
using DriverServiceEx.Device;

namespace CustomScale.Business.CustomScale
{
    public partial class VanScale
    {
        #region event defination

        public delegate void CheckScaleEventArgs();

        public delegate void DeviceActionEventArgs();

        /// <summary>
        /// Pairs one int scale number with its double weight, unlike DataUpLoadEventArgs, which
        /// passes many int-to-double pairs in one dictionary.
        /// </summary>
        public delegate void CheckScaleEventArg(int ScaleNo, double Weight);

        public delegate void DataUpLoadEventArgs(Dictionary<int, double> dicValue);

        public delegate void ConnectionEventArgs(bool Value);

        public delegate void SaveParameterActionEventArgs(SystemEnum.SystemSettingTypeEnum systemSettingType);

        public delegate void GetDoubleValueEventArgs(SystemEnum.SystemSettingTypeEnum systemSettingType, Dictionary<int, double> dicValue);

        public delegate void GetBoolenValueEventArgs(SystemEnum.SystemSettingTypeEnum systemSettingType, Dictionary<int, bool> dicValue);

        public delegate void ShowBtnSaveState();

        public delegate void ManualMeasuringSignalWriteCompleteEventArgs(bool value, SystemEnum.ManualMeasuringSignal ManualMeasuringSignal);

        public delegate void RealTimeValueEventArgs(string RealTimeTag, Dictionary<int, bool> dicValue);

        public delegate void RepairStateChangeEventArgs(bool State);

        public delegate void RepairStateProcessChangeEventArgs(bool SR,int Process);
        #endregion
    }
}
