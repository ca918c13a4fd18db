/*
 * Holds the X-Center base address and its relative API paths as constants. Each path starts with a
 * slash and has no host, so a full request address is the base address followed by one of these
 * paths.
 */
namespace SI.ControllerNetworkLayer.XCenter
{
    /// <summary>
    /// X-Center 常量
    /// </summary>
    public class UrlsConstantsXCenter
    {
        /// <summary>
        /// The value has a scheme, host and port, with no trailing slash. Being const, it is copied
        /// into calling assemblies when they are compiled.
        /// </summary>
        public const string XCenterUrl = "http://127.0.0.1:19000";

        /// <summary>
        /// 获取所有设备列表
        /// </summary>
        public const string DeviceList = "/api/v1/xcenter/device/device-list";

        public const string CabinetReadBinRcfgx2 = "/api/v1/device/cabinet/irregular/param/obtain";

        public const string ResetCabinetPosition = "/api/v1/screen/cabinet/resetPosition";

        /// <summary>
        /// The get and parse run-line-table paths share one prefix and differ only in the action
        /// segment.
        /// </summary>
        public const string GetRunLineTable = "/api/v1/device/cabinet/get/scanBoardRunLineTable";
        public const string ParseRunLineTable = "/api/v1/device/cabinet/parse/scanBoardRunLineTable";
        
        /// <summary>
        /// The send-card read and write paths differ only in the read or write segment.
        /// </summary>
        public const string SendcardReadData = "/api/v1/device/tool/read/sendcard/data";
        public const string SendcardWriteData = "/api/v1/device/tool/write/sendcard/data";
    }
}
