/*
 * Gives code written against this helper a Run that passes the action to
 * XxControllerCabinetController.Run and returns the task that call gives back.
 */
using System;
using System.Threading.Tasks;
using SI.ControllerNetworkLayer;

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
            return XxControllerCabinetController.Run(action);
        }
    }
}
