using System.Collections.Generic;

namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// 控制器硬件信息（/api/v1/device/hw）
    /// </summary>
    public class ControllerDetailInfo
    {
        /// <summary>
        /// 硬件类型，g3.5 为 mx 类型
        /// </summary>
        public string Type { get; set; }

        public ushort ModelID { get; set; }

        public string Name { get; set; }

        public string CustomName { get; set; }

        public string Sn { get; set; }

        public string HwVersion { get; set; }

        public string IpAddress { get; set; }

        public DeviceCapability Capability { get; set; }

        /// <summary>
        /// 输出接口（子卡）信息
        /// </summary>
        public List<ChildCardInfo> CardsInfo { get; set; }
    }

    /// <summary>
    /// 设备能力
    /// </summary>
    public class DeviceCapability
    {
        public int DeviceType { get; set; }
    }

    /// <summary>
    /// 输出接口（子卡）信息
    /// </summary>
    public class ChildCardInfo
    {
        public int ModelId { get; set; }

        public int SlotId { get; set; }
    }

    /// <summary>
    /// 锁定状态：Locked=1 时 Ip 为锁定方地址
    /// </summary>
    public class LockState
    {
        public int Locked { get; set; }

        public string Ip { get; set; }
    }

    /// <summary>
    /// 设备 IP 信息
    /// </summary>
    public class IpAddressData
    {
        public string Address { get; set; }
    }
}
