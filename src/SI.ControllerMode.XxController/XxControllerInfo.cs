/*
 * Describes a controller with two pairs of cabinet lists, one shown within the authorised range
 * and one complete. Basic properties and cabinet info are linked only through equal ulong ids.
 * Lookups search only the shown lists. XServerResponse is the generic reply envelope with a code
 * and typed data.
 */
using System.Collections.Generic;

namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// 控制器及其机柜
    /// </summary>
    public class XxControllerInfo
    {
        /// <summary>
        /// EquipmentManagerService keys controllers by this object's IpAddress, so a null here
        /// keeps the controller out.
        /// </summary>
        public ControllerDetailInfo ControllerInfo { get; set; }

        public ushort ModelId { get; set; }

        public EquipmentConnectionMode ConnectionMode { get; set; }

        public IpAddressData IpAddressData { get; set; }

        public LockState LockState { get; set; }

        public bool IsXCenter { get; set; }

        public bool IsUserver { get; set; }

        /// <summary>
        /// 授权范围内显示的机柜基本信息
        /// </summary>
        public List<JsonCabinetBasicProp> CabinetBaseinfoList { get; set; }

        /// <summary>
        /// 全部机柜基本信息
        /// </summary>
        public List<JsonCabinetBasicProp> CabinetBaseinfoListAll { get; set; }

        /// <summary>
        /// 授权范围内显示的机柜
        /// </summary>
        public List<JsonCabinetInfo> CabinetInfoList { get; set; }

        /// <summary>
        /// 全部机柜
        /// </summary>
        public List<JsonCabinetInfo> CabinetInfoListAll { get; set; }

        /// <summary>
        /// 在授权范围内显示的机柜中查找接收卡
        /// </summary>
        public bool GetReceiverCardInfo(ulong receiverCardId, out JsonCabinetBasicProp basicProp, out JsonCabinetInfo cabinetInfo)
        {
            // Find returns the first match, and a null list yields null. A cabinet present only in
            // the complete lists is not found.
            basicProp = CabinetBaseinfoList?.Find(prop => prop.Id == receiverCardId);
            cabinetInfo = CabinetInfoList?.Find(info => info.ID == receiverCardId);
            // True if either lookup matched, so one out value can still be null. For example, an
            // id only in CabinetInfoList gives a null basicProp, a set cabinetInfo, and true.
            return basicProp != null || cabinetInfo != null;
        }
    }

    /// <summary>
    /// 机柜（接收卡）信息
    /// </summary>
    public class JsonCabinetInfo
    {
        public ulong ID { get; set; }

        public int OutputCardID { get; set; }

        public short OutputId { get; set; }

        public uint Index { get; set; }

        public string RvCardName { get; set; }

        public string CabType { get; set; }

        public string Manufacture { get; set; }
    }

    /// <summary>
    /// 机柜基本信息
    /// </summary>
    public class JsonCabinetBasicProp
    {
        public ulong Id { get; set; }

        public ushort ModelId { get; set; }

        public string MacAddr { get; set; }

        public string UserVer { get; set; }
    }

    /// <summary>
    /// 控制器应答 {"code":0,"msg":"...","data":...}
    /// </summary>
    public class XServerResponse<T>
    {
        /// <summary>
        /// Code is not interpreted here; callers decide what counts as success.
        /// </summary>
        public int Code { get; set; }

        public T Data { get; set; }
    }
}
