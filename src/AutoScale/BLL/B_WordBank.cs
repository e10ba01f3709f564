/*
 * Reads WordBank.xml from the program folder into plain models: one method maps each root-level
 * Word element to code, language and text, the other maps each Group element to its name plus its
 * nested Word elements' codes and control names. Both reload the file on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AutoScale.Model.XML;

namespace AutoScale.BLL
{
    /// <summary>
    /// 字库：读取程序目录下的WordBank.xml
    /// </summary>
    public class B_WordBank
    {
        private readonly string path = AppDomain.CurrentDomain.BaseDirectory + "WordBank.xml";

        /// <summary>
        /// 全部词条（每种语言一条）
        /// </summary>
        public List<WordCodeModel> GetWordCodeDetail()
        {
            // A missing attribute gives a null property, because casting a null XAttribute to
            // string returns null.
            return XDocument.Load(path).Root.Elements("Word").Select(w => new WordCodeModel
            {
                Code = (string)w.Attribute("Code"),
                LanguageCode = (string)w.Attribute("LanguageCode"),
                LanguageText = (string)w.Attribute("LanguageText")
            }).ToList();
        }

        /// <summary>
        /// 词条分组（编码和控件名）
        /// </summary>
        public List<WordCodeGroupModel> GetWordCodeGroupDetail()
        {
            return XDocument.Load(path).Root.Elements("Group").Select(g => new WordCodeGroupModel
            {
                GroupName = (string)g.Attribute("GroupName"),
                ListWordCodeModels = g.Elements("Word").Select(w => new WordCodeModel
                {
                    Code = (string)w.Attribute("Code"),
                    ControlName = (string)w.Attribute("ControlName")
                }).ToList()
            }).ToList();
        }
    }
}
