/*
 * Reads and writes key=value pairs in INI text files by loading the whole file as lines, finding
 * the [section] header, and for a write rewriting the whole file. Both methods take the same
 * static lock, so within one process a read never sees a rewrite that is only half done.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Common
{
    /// <summary>
    /// INI文件读写
    /// </summary>
    public class INIHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 写入键值，节或键不存在时添加
        /// </summary>
        public static void Write(string section, string key, string value, string path)
        {
            lock (locker)
            {
                List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
                // The header line is trimmed but the section name is compared case-sensitively,
                // and if a header appears twice only the first one is used.
                int index = lines.FindIndex(l => l.Trim() == "[" + section + "]");
                // A missing section is added at the end of the file with its key; for example,
                // Write("A","k","1") on a missing file gives the lines "[A]" and "k=1".
                if (index < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    index++;
                    // Walks past the header until it reaches the next header or a line whose text
                    // before the first '=' is the key; a line with no '=' is compared as a whole.
                    while (index < lines.Count && !lines[index].Trim().StartsWith("[") && lines[index].Split('=')[0].Trim() != key)
                        index++;
                    // If the key is found, its whole line is replaced. Otherwise the key is
                    // inserted just before the next header, or at the end of the file.
                    if (index < lines.Count && !lines[index].Trim().StartsWith("["))
                        lines[index] = key + "=" + value;
                    else
                        lines.Insert(index, key + "=" + value);
                }
                File.WriteAllLines(path, lines);
            }
        }

        /// <summary>
        /// 读取键值，不存在时返回空字符串
        /// </summary>
        public static string Read(string section, string key, string path)
        {
            lock (locker)
            {
                if (!File.Exists(path))
                    return string.Empty;
                bool inSection = false;
                foreach (string line in File.ReadAllLines(path))
                {
                    string text = line.Trim();
                    // Any line that starts with '[' changes the current section, so a key only
                    // matches under its own header. The first match wins, and the value is
                    // everything after the first '=', trimmed, so "k = a=b" gives "a=b".
                    if (text.StartsWith("["))
                        inSection = text == "[" + section + "]";
                    else if (inSection && text.Split('=')[0].Trim() == key)
                        return text.Substring(text.IndexOf('=') + 1).Trim();
                }
                return string.Empty;
            }
        }
    }
}
