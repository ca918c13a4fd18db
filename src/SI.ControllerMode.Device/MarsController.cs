/*
 * Pairs a Mars controller's XxControllerInfo with its scan-board list.
 * EquipmentManagerService.AddMarsController stores that list under the controller's IP, or an
 * empty list if it is null. Each board fixes its controller, cabinet and basic properties at
 * construction.
 */
using System.Collections.Generic;
using SI.ControllerMode.XxController;

namespace SI.ControllerMode.Device
{
    /// <summary>
    /// Mars（串口）控制器及其扫描板
    /// </summary>
    public class MarsController
    {
        /// <summary>
        /// Must carry ControllerInfo.IpAddress; otherwise neither the controller nor its boards are
        /// stored.
        /// </summary>
        public XxControllerInfo _xxControllerInfo;

        public List<MarsControllerEquipment> _marsControllerEquipments;
    }

    /// <summary>
    /// Mars 控制器上的一块扫描板
    /// </summary>
    public class MarsControllerEquipment
    {
        public MarsControllerEquipment(XxControllerInfo controllerInfo, JsonCabinetInfo cabinetInfo, JsonCabinetBasicProp basicProp)
        {
            ControllerInfo = controllerInfo;
            CabinetInfo = cabinetInfo;
            BasicProp = basicProp;
        }

        public XxControllerInfo ControllerInfo { get; private set; }

        public JsonCabinetInfo CabinetInfo { get; private set; }

        public JsonCabinetBasicProp BasicProp { get; private set; }

        /// <summary>
        /// 控制器名_发送卡_端口_序号
        /// </summary>
        public string Id2 { get; set; }

        /// <summary>
        /// Settable after construction, unlike the three objects passed to the constructor.
        /// </summary>
        public int SenderIndex { get; set; }
    }
}
