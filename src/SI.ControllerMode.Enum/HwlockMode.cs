namespace SI.ControllerMode.Enum
{
    /// <summary>
    /// 控制器硬件锁操作，名称即请求的 HTTP 方法
    /// </summary>
    public enum HwlockMode
    {
        /// <summary>
        /// 查询锁定状态
        /// </summary>
        Query,

        /// <summary>
        /// 锁定
        /// </summary>
        Lock
    }

    /// <summary>
    /// 机柜状态操作码【0 恢复 1关闭】
    /// </summary>
    public static class CabinetState
    {
        /// <summary>
        /// 开机（恢复）
        /// </summary>
        public const int POWER_ON = 0;
    }
}
