namespace SI.ControllerMode
{
    /// <summary>
    /// 控制器的连接方式
    /// </summary>
    public enum EquipmentConnectionMode
    {
        /// <summary>
        /// 网络直连（mx 类型，硬件类型 g3.5）
        /// </summary>
        XctrlLocation,

        /// <summary>
        /// 网络直连（cx 类型）
        /// </summary>
        XctrlMenuAndLocation,

        /// <summary>
        /// 经 U-Server 连接
        /// </summary>
        XX1000DesktopUServer,

        /// <summary>
        /// 经 X-Center 连接的 M3 控制器
        /// </summary>
        M3Controller,

        /// <summary>
        /// 经 X-Center 连接的控制器
        /// </summary>
        MCTRL600OrMCTRL660,

        /// <summary>
        /// 串口（Mars）
        /// </summary>
        Mars,

        /// <summary>
        /// 网络
        /// </summary>
        NetWork
    }
}
