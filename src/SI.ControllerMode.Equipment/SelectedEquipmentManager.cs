using System.Collections.Generic;
using Singleton;

namespace SI.ControllerMode.Equipment
{
    /// <summary>
    /// 调用方（界面）的选择：选中的设备与连接方式
    /// </summary>
    public class SelectedEquipmentManager : NormalSingleton<SelectedEquipmentManager>
    {
        /// <summary>
        /// 选中的设备
        /// </summary>
        public List<SelectedEquipment> SelectedEquipmentList { get; set; } = new List<SelectedEquipment>();

        /// <summary>
        /// 读取机柜的控制器 IP
        /// </summary>
        public string ConnectionDevice { get; set; }

        /// <summary>
        /// 上次选择的控制器 IP
        /// </summary>
        public string LastSelectConnectionDevice { get; set; }

        /// <summary>
        /// 经 X-Center 连接
        /// </summary>
        public bool IsXCenter { get; set; }

        /// <summary>
        /// 经 U-Server 连接
        /// </summary>
        public bool IsUServer { get; set; }
    }

    /// <summary>
    /// 选中的设备：控制器 IP 及输出口
    /// </summary>
    public class SelectedEquipment
    {
        public string IpAddress { get; set; }

        public int OutputId { get; set; }
    }
}
