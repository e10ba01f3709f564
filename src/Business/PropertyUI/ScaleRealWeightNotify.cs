namespace CustomScale.Business.PropertyUI
{
    /// <summary>
    /// 料斗核定结果（界面显示）
    /// </summary>
    public class ScaleRealWeightNotify
    {
        /// <summary>
        /// 料斗号
        /// </summary>
        public string ScaleNO { get; set; }
        /// <summary>
        /// 实际重量
        /// </summary>
        public string RealWeight { get; set; }
        /// <summary>
        /// 是否超差
        /// </summary>
        public bool IsError { get; set; }
    }
}
