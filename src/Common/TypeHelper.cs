/*
 * Returns the [Description] text of the field named by a value, looked up on the value's declared
 * type, and falls back to the value's own text.
 */
using System.ComponentModel;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// 类型帮助
    /// </summary>
    public class TypeHelper
    {
        private static readonly TypeHelper ins = new TypeHelper();

        public static TypeHelper GetIns()
        {
            return ins;
        }

        /// <summary>
        /// 取值的[Description]文本，没有时取值的名称
        /// </summary>
        public string GetDescription<T>(T value)
        {
            // GetField looks for a public field with the name that ToString gives. A combined
            // flags value such as "A, B", or an undefined number such as "5", matches no field, so
            // that text is returned as it is.
            FieldInfo field = typeof(T).GetField(value.ToString());
            DescriptionAttribute description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return description == null ? value.ToString() : description.Description;
        }
    }
}
