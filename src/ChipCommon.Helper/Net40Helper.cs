using System;
using System.Threading;
using System.Threading.Tasks;

namespace ChipCommon.Helper
{
    /// <summary>
    /// .NET 4.0 兼容帮助类
    /// </summary>
    public static class Net40Helper
    {
        /// <summary>
        /// 在后台线程中执行，返回其任务
        /// </summary>
        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            }) { IsBackground = true }.Start();
            return tcs.Task;
        }
    }
}
