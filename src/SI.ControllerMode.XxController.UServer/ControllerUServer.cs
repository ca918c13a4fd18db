/*
 * Holds U-Server replies: the device list entry, node detail, subcards, cabinet info, update
 * state, and brightness and genlock settings. Property names stay lowercase like the JSON keys, so
 * default Json.NET binding matches them exactly. Nested classes mirror nested JSON objects.
 */
using System.Collections.Generic;

namespace SI.ControllerMode.XxController.UServer
{
    /// <summary>
    /// U-Server 设备列表中的控制器
    /// </summary>
    public class ControllerUServer
    {
        /// <summary>
        /// EquipmentManagerService keys its U-Server table by this value. A later entry with the
        /// same ip replaces the earlier one, and a null ip throws ArgumentNullException there.
        /// </summary>
        public string ip { get; set; }

        public string modelName { get; set; }

        /// <summary>
        /// Each entry pairs a linkType with its port, so one controller can offer several.
        /// </summary>
        public List<Protocol> protocols { get; set; }

        /// <summary>
        /// 登录得到的 token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 控制器提供的连接协议及端口
        /// </summary>
        public class Protocol
        {
            public string linkType { get; set; }

            public int port { get; set; }
        }
    }

    /// <summary>
    /// U-Server 控制器详情（node/detail）
    /// </summary>
    public class ControllerInfo
    {
        /// <summary>
        /// Null when the reply has no general object, so read name with a null check.
        /// </summary>
        public General general { get; set; }

        public int modelId { get; set; }

        public string sn { get; set; }

        public string version { get; set; }

        public int deviceType { get; set; }

        public class General
        {
            public string name { get; set; }
        }
    }

    /// <summary>
    /// U-Server 子卡列表（node/subcards）
    /// </summary>
    public class SubCards
    {
        /// <summary>
        /// Null when the reply has no subcards array.
        /// </summary>
        public List<SubCard> subcards { get; set; }

        public class SubCard
        {
            public int modelId { get; set; }

            public int slotId { get; set; }
        }
    }

    /// <summary>
    /// U-Server 机柜信息（cabinet/info-v2）
    /// </summary>
    public class CardInfoUserver
    {
        /// <summary>
        /// Text here, while JsonCabinetInfo.ID is a ulong.
        /// </summary>
        public string cabinetID { get; set; }

        public int cabinetIndex { get; set; }

        public BaseInfo cabinetBaseInfo { get; set; }

        /// <summary>
        /// Slot and connector locate the cabinet on the controller.
        /// </summary>
        public IdObj cabinetIdObj { get; set; }

        public PhysicalInfo cabinetPhysicalInfo { get; set; }

        public class BaseInfo
        {
            public string macAddr { get; set; }

            public int modelId { get; set; }

            public string modelName { get; set; }

            public string workVer { get; set; }

            public string cabType { get; set; }
        }

        public class IdObj
        {
            public int slotId { get; set; }

            public int connectorId { get; set; }
        }

        public class PhysicalInfo
        {
            public string manuFacture { get; set; }
        }
    }

    /// <summary>
    /// 升级进度，status 为 3 表示完成
    /// </summary>
    public class UpdateState
    {
        /// <summary>
        /// Matches the cabinetID text of CardInfoUserver.
        /// </summary>
        public string cabinetID { get; set; }

        public int status { get; set; }
    }

    /// <summary>
    /// 动态提亮设置
    /// </summary>
    public class DynamicBoosterConfig
    {
        public int screenID { get; set; }

        /// <summary>
        /// A number rather than a bool, as carried in the JSON.
        /// </summary>
        public int enable { get; set; }

        public int level { get; set; }
    }

    /// <summary>
    /// 帧率同步锁设置
    /// </summary>
    public class GenlockConfig
    {
        public int ledScreenID { get; set; }

        public int syncLockType { get; set; }

        /// <summary>
        /// A float, so fractional frame rates are kept.
        /// </summary>
        public float frameRate { get; set; }
    }
}
