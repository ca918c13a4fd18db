/*
 * Holds two per-cabinet replies, both keyed by the ulong cabinet Id: scan direction with cascade
 * position, and Rcfgx2 text.
 */
namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// 发送卡上扫描板的扫描方向和级联位置（/api/v1/device/cabinet/displayparams）
    /// </summary>
    public class XServerDisplayParams
    {
        public ulong Id { get; set; }

        public int ScanDirection { get; set; }

        public int CascadeIndex { get; set; }
    }

    /// <summary>
    /// 异形箱体回读参数
    /// </summary>
    public class IrregularCabinetReadInfo
    {
        public ulong Id { get; set; }

        public string Rcfgx2 { get; set; }
    }
}
