namespace CustomScale.Business.CustomModel
{
    /// <summary>
    /// 配方明细（每层一条）
    /// </summary>
    public class FormulaDetailModel
    {
        /// <summary>
        /// 层号
        /// </summary>
        public int FloorNum { get; set; }
        /// <summary>
        /// 配方名
        /// </summary>
        public string FormulaName { get; set; }
        /// <summary>
        /// 配方码
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 料仓名
        /// </summary>
        public string BucketName { get; set; }
        /// <summary>
        /// 料仓码
        /// </summary>
        public string BucketNo { get; set; }
        /// <summary>
        /// 称量模式
        /// </summary>
        public int TareModel { get; set; }
        /// <summary>
        /// 给料时间
        /// </summary>
        public decimal OutShortTime { get; set; }
        /// <summary>
        /// 给定值
        /// </summary>
        public decimal Standard { get; set; }
        /// <summary>
        /// 正超差范围
        /// </summary>
        public decimal PlusTolerance { get; set; }
        /// <summary>
        /// 负超差范围
        /// </summary>
        public decimal NegativeTolerance { get; set; }
        /// <summary>
        /// 预报差范围
        /// </summary>
        public decimal EarlyWarning { get; set; }
        /// <summary>
        /// 高频流量
        /// </summary>
        public decimal HFFlow { get; set; }
        /// <summary>
        /// 中频流量
        /// </summary>
        public decimal IFFFlow { get; set; }
        /// <summary>
        /// 低频流量
        /// </summary>
        public decimal LFFLow { get; set; }
        /// <summary>
        /// 极低频流量
        /// </summary>
        public decimal ELFFlow { get; set; }
        /// <summary>
        /// 高频称量数
        /// </summary>
        public int HFNumber { get; set; }
        /// <summary>
        /// 中频称量数
        /// </summary>
        public int IFFNumber { get; set; }
        /// <summary>
        /// 低频称量数
        /// </summary>
        public int LFNumber { get; set; }
        /// <summary>
        /// 极低频称量数
        /// </summary>
        public int ELFNumber { get; set; }
        /// <summary>
        /// 自动排除
        /// </summary>
        public int AutoExclude { get; set; }
        /// <summary>
        /// 空称量超时
        /// </summary>
        public int EmptyNumber { get; set; }
        /// <summary>
        /// 除尘
        /// </summary>
        public int DustRemoval { get; set; }
        /// <summary>
        /// 除尘时间t2
        /// </summary>
        public decimal DedustTime { get; set; }
        /// <summary>
        /// 振动器选择
        /// </summary>
        public int VibrationChoose { get; set; }
        /// <summary>
        /// 动态调整
        /// </summary>
        public int DynamicAdjustment { get; set; }
        /// <summary>
        /// 动态上限超差
        /// </summary>
        public decimal AddTolerance { get; set; }
        /// <summary>
        /// 动态下限超差
        /// </summary>
        public decimal SubtractTolerance { get; set; }
        /// <summary>
        /// 称量百分比
        /// </summary>
        public decimal WeightPercent { get; set; }
        /// <summary>
        /// 手动称量
        /// </summary>
        public int ManualMeasuring { get; set; }
    }
}
