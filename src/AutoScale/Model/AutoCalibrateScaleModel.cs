using System;

namespace AutoScale.Model
{
    /// <summary>
    /// 料斗自动核定
    /// </summary>
    public class AutoCalibrateScaleModel
    {
        /// <summary>
        /// 料位编号
        /// </summary>
        public int ScaleNo { get; set; }
        /// <summary>
        /// 核定料位状态
        /// </summary>
        public CalibrateStateEnum CalibrateState { get; set; }
        /// <summary>
        /// 是否需要核查料斗一致性
        /// </summary>
        public bool IsCalibrate { get; set; }
        /// <summary>
        /// 要核定的料位重量
        /// </summary>
        public decimal SetValue { get; set; }
        /// <summary>
        /// 料位核定时允许的偏差
        /// </summary>
        public decimal Tolerance { get; set; }
        /// <summary>
        /// 核定取到的实际值
        /// </summary>
        public decimal CalibrateRealValue { get; set; }
        /// <summary>
        /// 是否超差
        /// </summary>
        public bool IsError { get; set; }
        /// <summary>
        /// 核定开始时间
        /// </summary>
        public DateTime CalibrateStartTime { get; set; }
        /// <summary>
        /// 核定结束时间
        /// </summary>
        public DateTime CalibrateEndTime { get; set; }
    }
}
