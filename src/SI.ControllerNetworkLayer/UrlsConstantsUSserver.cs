#region Using Directives

#endregion

namespace SI.ControllerNetworkLayer
{
    /// <summary> 新增U控接口
    /// V1.2网络请求URL列表
    /// </summary>
    public class UrlsConstantsUSserver
    {
        /// <summary>
        /// UServer服务器设备列表
        /// </summary>
        public const string DeviceList = "http://127.0.0.1:19999/unico/v1/ucenter/device-list?clientType=10";

        /// <summary>
        /// /unico/v1/system/auth/login
        /// </summary>
        public const string Token =  "/unico/v1/system/auth/login";

        /// <summary>
        /// 机箱基本信息URL
        /// </summary>
        public const string Cabinet = "/unico/v1/cabinet/info-v2";

        /// <summary>
        /// 下Bin
        /// </summary>
        public const string MxSuPutCabinetRvCardBin = "/unico/v1/cabinet/bin";

        /// <summary>
        /// 刷新状态
        /// </summary>
        public const string StatesProgress = "/unico/v1/cabinet/states-progress";

        /// <summary>
        /// 灌序列号
        /// </summary>
        public const string CabinetSolid = "/unico/v1/cabinet/solid";

        /// <summary>
        /// 重启
        /// </summary>
        public const string CabinetReboot = "/unico/v1/cabinet/reboot";

        /// <summary>
        /// 接收卡升级
        /// </summary>
        public const string CabinetRxUpdate = "/unico/v1/cabinet/upgrade";

        /// <summary>
        /// 硬件基本信息 URL
        /// </summary>
        public const string HwDetail = "/unico/v1/node/detail";

        /// <summary>
        /// 网络信息 URL
        /// </summary>
        public const string HwEthernet = "/unico/v1/node/ethernet";

        /// <summary>
        /// 版本信息URL
        /// </summary>
        public const string HwVersion = "/unico/v1/node/firmware/version";

        /// <summary>
        /// 发送卡板卡信息
        /// </summary>
        public const string HwCard = "/unico/v1/node/subcards";

        /// <summary>
        /// IP地址的获取保存 POST Body json对象以下的字段
        /// </summary>
        public const string HwIpAddress = "/unico/v1/node/ethernet";

        /// <summary>
        /// 接收卡数据采集
        /// </summary>
        public const string SelfTestRead = "/unico/v1/cabinet/read-data-transfer";

        /// <summary>
        /// 接收卡数据写入
        /// </summary>
        public const string SelfTestWrite = "/unico/v1/cabinet/write-data-transfer";

        /// <summary>
        /// 刷新接口
        /// </summary>
        public const string MxSuCabinetStateOp = "/unico/v1/cabinet/refresh";

        /// <summary>
        /// 动态提亮
        /// </summary>
        public const string DynamicEnable = "/unico/v1/screen/dynamic-booster";

        /// <summary>
        /// 设置帧率接口
        /// </summary>
        public const string SetFrame = "/unico/v1/ledscreen/sync-lock";

        /// <summary>
        /// Gamma curve svalue
        /// </summary>
        public const string Gamma = "/unico/v1/ledscreen/gamma";

        /// <summary>
        /// 模组绘制使能
        /// </summary>
        public const string ControlHitScreenEnable = "/unico/v1/ledscreen/painter/enable";

        /// <summary>
        /// 设置背景色
        /// </summary>
        public const string SetBackGround = "/unico/v1/ledscreen/painter/backgroundcolor";

        /// <summary>
        /// 多区域绘制接口
        /// </summary>
        public const string DrawMutiRegion = "/unico/v1/ledscreen/painter/region";
    }
}
