using System;

namespace AutoScale.Model
{
    /// <summary>
    /// 料位核定记录
    /// </summary>
    public class ScaleCheckModel
    {
        /// <summary>
        /// 料斗号
        /// </summary>
        public string ScaleNo { get; set; }
        /// <summary>
        /// 允许偏差值
        /// </summary>
        public string Tolerance { get; set; }
        /// <summary>
        /// 设定值
        /// </summary>
        public string StandardValue { get; set; }
        /// <summary>
        /// 实际取到的值
        /// </summary>
        public string RealValue { get; set; }
        /// <summary>
        /// 核定开始时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 核定结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }
}
