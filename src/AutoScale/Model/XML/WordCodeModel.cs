namespace AutoScale.Model.XML
{
    /// <summary>
    /// 字库词条
    /// </summary>
    public class WordCodeModel
    {
        /// <summary>
        /// 词条编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 使用词条的控件名
        /// </summary>
        public string ControlName { get; set; }
        /// <summary>
        /// 语言编码
        /// </summary>
        public string LanguageCode { get; set; }
        /// <summary>
        /// 词条文本
        /// </summary>
        public string LanguageText { get; set; }
    }
}
