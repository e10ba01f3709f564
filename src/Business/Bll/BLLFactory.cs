/*
 * Hands out one T per type argument, built once when BLLFactory<T>'s static field is initialized.
 */
namespace CustomScale.Business.Bll
{
    /// <summary>
    /// 业务对象工厂：每个类型共用一个实例
    /// </summary>
    public class BLLFactory<T> where T : class, new()
    {
        private static readonly T instance = new T();

        public static T Instance
        {
            get { return instance; }
        }
    }
}
