namespace SI.ControllerMode.XxController.XCenter
{
    /// <summary>
    /// X-Center 设备列表中的控制器；Ip 以 "M3/" 开头的是 M3 控制器
    /// </summary>
    public class ControllerXCenter
    {
        public string Ip { get; set; }

        public int ApiPort { get; set; }
    }
}
