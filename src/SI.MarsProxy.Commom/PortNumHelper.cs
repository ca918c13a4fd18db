/*
 * Maps a controller model id to its output port count. Models not in the table get the default.
 */
using System.Collections.Generic;

namespace SI.MarsProxy.Commom
{
    /// <summary>
    /// 控制器型号的输出网口数
    /// </summary>
    public static class PortNumHelper
    {
        /// <summary>
        /// 默认网口数
        /// </summary>
        public const int DefaultPortNumber = 16;

        /// <summary>
        /// 网口数不同于默认值的型号
        /// </summary>
        public static readonly Dictionary<int, int> PortNumbers = new Dictionary<int, int>
        {
            { 0x0301, 4 },
            { 0x0320, 32 }
        };

        public static int GetPortNumber(int modelId)
        {
            int portNumber;
            // For example, 0x0320 gives 32, 0x0301 gives 4, and any other id gives 16.
            return PortNumbers.TryGetValue(modelId, out portNumber) ? portNumber : DefaultPortNumber;
        }
    }
}
