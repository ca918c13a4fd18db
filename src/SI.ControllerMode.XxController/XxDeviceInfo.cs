/*
 * Holds one controller's announced connection details. ToString gives a log line such as
 * "<ip>:8001 ModelId=5 " followed by the ConnectionMode name, and omits Https.
 */
namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// 控制器 UDP 广播得到的设备连接信息
    /// </summary>
    public class XxDeviceInfo
    {
        public string Ip { get; set; }

        public int ApiPort { get; set; }

        public bool Https { get; set; }

        public EquipmentConnectionMode ConnectionMode { get; set; }

        public ushort ModelId { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1} ModelId={2} {3}", Ip, ApiPort, ModelId, ConnectionMode);
        }
    }
}
