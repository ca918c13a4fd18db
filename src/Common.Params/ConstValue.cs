using Singleton;

namespace Common.Params
{
    /// <summary>
    /// 程序运行时的公共参数
    /// </summary>
    public class ConstValue : NormalSingleton<ConstValue>
    {
        /// <summary>
        /// 当前帧率
        /// </summary>
        public double CurrentFrame { get; set; }
    }
}
