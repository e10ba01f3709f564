using System.ComponentModel;

namespace CustomScale.Business.Common.SystemManage
{
    /// <summary>
    /// 系统枚举
    /// </summary>
    public class SystemEnum
    {
        /// <summary>
        /// 系统参数类型
        /// </summary>
        public enum SystemSettingTypeEnum
        {
        }

        /// <summary>
        /// 人工切手动称重信号
        /// </summary>
        public enum ManualMeasuringSignal
        {
        }

        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogTypeEnum
        {
            [Description("手动称量")]
            ManualMeasuring
        }
    }
}
