using System.Collections.Generic;

namespace AutoScale.Model.XML
{
    /// <summary>
    /// 字库分组
    /// </summary>
    public class WordCodeGroupModel
    {
        /// <summary>
        /// 分组名
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 分组的词条
        /// </summary>
        public List<WordCodeModel> ListWordCodeModels { get; set; }
    }
}
