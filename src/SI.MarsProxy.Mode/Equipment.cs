namespace SI.MarsProxy.Mode
{
    /// <summary>
    /// Mars 服务连接的串口控制器
    /// </summary>
    public class Equipment
    {
        /// <summary>
        /// 串口名，用作控制器名称
        /// </summary>
        public string PortName { get; set; }

        public int ModelId { get; set; }

        /// <summary>
        /// 发送卡模块 ID（十六进制文本）
        /// </summary>
        public string ModuleID { get; set; }

        /// <summary>
        /// 级联的发送卡数量
        /// </summary>
        public int Count { get; set; } = 1;
    }

    /// <summary>
    /// 发送卡类型（按模块 ID）
    /// </summary>
    public enum NSCardType : ushort
    {
        Unknown = 0
    }
}
