using System;

namespace Singleton
{
    /// <summary>
    /// 单例基类：每个类型 T 只有一个实例
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NormalSingleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
