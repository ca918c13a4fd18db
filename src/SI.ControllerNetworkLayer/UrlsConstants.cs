#region Using Directives

#endregion

namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// V1.2网络请求URL列表
    /// </summary>
    public class UrlsConstants
    {
        /// <summary>
        /// 机箱信息URL
        /// </summary>
        public const string Cabinet = "/api/v1/device/cabinet";

        /// <summary>
        /// 机箱基本信息URL
        /// </summary>
        public const string CabinetBaseinfo = "/api/v1/device/cabinet/baseinfo";

        /// <summary>
        /// 下Bin
        /// </summary>
        public const string MxSuPutCabinetRvCardBin = "/api/v1/device/cabinet/rvcardbin";

        /// <summary>
        /// 灌序列号
        /// </summary>
        public const string CabinetSolid = "/api/v1/device/cabinet/solid";

        /// <summary>
        /// 重启
        /// </summary>
        public const string CabinetReboot = "/api/v1/device/cabinet/reboot";

        /// <summary>
        /// 接收卡升级
        /// </summary>
        public const string CabinetRxUpdate = "/api/v1/device/cabinet/rvupdate?id={id}&moduleID={moduleID}&token={token}";

        /// <summary>
        /// 接收卡贴图升级
        /// </summary>
        public const string CabinetPreStoreImage = "/api/v1/device/cabinet/prestoreimage";

        /// <summary>
        /// 硬件基本信息
        /// </summary>
        public const string Hw = "/api/v1/device/hw";

        /// <summary>
        /// 发送卡板卡信息
        /// </summary>
        public const string HwCard = "/api/v1/device/outputcard/info";

        /// <summary>
        /// 支持的接口与协议版本
        /// </summary>
        public const string ProtocolVer = "/api/protocol/version";

        /// <summary>
        /// 接收卡锁定解锁
        /// </summary>
        public const string HwLock = "/api/v1/device/hw/lock";

        /// <summary>
        /// IP地址的获取保存 POST Body json对象以下的字段
        /// </summary>
        public const string HwIpAddress = "/api/v1/device/hw/ipaddress";

        /// <summary>
        /// 读取接收卡数据
        /// </summary>
        public const string SelfTestReadV0 = "/api/v1/device/selftest/read";

        /// <summary>
        /// 写入接收卡数据
        /// </summary>
        public const string SelfTestSendV0 = "/api/v1/device/selftest/send";

        /// <summary>
        /// 读取接收卡数据
        /// </summary>
        public const string SelfTestReadV1 = "/api/v1/device/tool/read/rvcard/data";

        /// <summary>
        /// 写入接收卡数据
        /// </summary>
        public const string SelfTestWriteV1 = "/api/v1/device/tool/write/rvcard/data";

        /// <summary>
        /// 刷新接口
        /// </summary>
        public const string MxSuCabinetStateOp = "/api/v1/device/cabinet/state?op={op}";

        /// <summary>
        /// ABL亮度均匀性开关
        /// </summary>
        public const string ABLEnable = "/api/v1/device/processing/imagequality/abl/enable";

        /// <summary>
        /// ITMO使能开关
        /// </summary>
        public const string ItmoEnable = "/api/v1/device/processing/imagequality/itmo/enable";

        /// <summary>
        /// EDE使能开关
        /// </summary>
        public const string EDEEnable = "/api/v1/device/processing/imagequality/ede/enable";

        /// <summary>
        /// EDE增益
        /// </summary>
        public const string EDEGain = "/api/v1/device/processing/imagequality/ede/gain";

        /// <summary>
        /// ABL修正系数
        /// </summary>
        public const string ABLCoef = "/api/v1/device/processing/imagequality/abl/coefficient";

        /// <summary>
        /// ABL测量值
        /// </summary>
        public const string ABLMeasure = "/api/v1/device/processing/imagequality/abl/measurement";

        /// <summary>
        /// 设置帧率接口
        /// </summary>
        public const string SetFrame = "/api/v1/device/correctionop/cabinets/testvsyncvalue";

        /// <summary>
        /// Gamma curve svalue
        /// </summary>
        public const string Gamma = "/api/v1/device/cabinet/gamma";

        /// <summary>
        /// SCREENABL均匀性开关
        /// </summary>
        public const string ScreenABLEnable = "/api/v1/screen/processing/imagequality/abl/enable";

        /// <summary>
        /// SCREEN ITMO使能开关
        /// </summary>
        public const string ScreenItmoEnable = "/api/v1/screen/processing/imagequality/itmo/enable";

        /// <summary>
        /// SCREEN EDE使能开关
        /// </summary>
        public const string ScreenEDEEnable = "/api/v1/screen/processing/imagequality/ede/enable";

        /// <summary>
        /// SCREEN EDE增益
        /// </summary>
        public const string ScreenEDEGain = "/api/v1/screen/processing/imagequality/ede/gain";

        /// <summary>
        /// SCREEN ABL修正系数
        /// </summary>
        public const string ScreenABLCoef = "/api/v1/screen/processing/imagequality/abl/coefficient";

        /// <summary>
        /// SCREENABL测量值
        /// </summary>
        public const string ScreenABLMeasure = "/api/v1/screen/processing/imagequality/abl/measurement";

        /// <summary>
        /// 模组绘制使能接口
        /// </summary>
        public const string ControlHitScreenEnable = "/api/v1/device/hwscreen/correction";

        /// <summary>
        /// 设置背景色
        /// </summary>
        public const string SetBackGround = "/api/v1/device/hwscreen/backgroundchanged";

        /// <summary>
        /// 区域绘制接口
        /// </summary>
        public const string Drawregion = "/api/v1/device/hwscreen/correction/drawregion";

        /// <summary>
        /// 多区域绘制接口
        /// </summary>
        public const string DrawMutiRegion = "/api/v1/device/hwscreen/correction/drawmultiregion";

        /// <summary>
        ///  多区域绘制接口 屏端
        /// </summary>
        public const string DrawMutiRegionScreen = "/api/v1/screen/hwscreen/correction/drawmultiregion";

        /// <summary>
        /// 清除接口
        /// </summary>
        public const string Clear = "/api/v1/device/hwscreen/clear";

        /// <summary>
        /// 显示参数
        /// </summary>
        public const string DisplayParams = "/api/v1/device/cabinet/displayparams";

        /// <summary>
        /// 输出方式配置 0=发送卡直连 1=控制卡拓扑连接
        /// </summary>
        public const string ScreenOutput = "/api/v1/screen/output";
        /// <summary>
        /// phrete test
        /// </summary>
        public const string CinemaTest = "/api/v1/device/screen/controller/pattern/cinema/test";
    }
}
