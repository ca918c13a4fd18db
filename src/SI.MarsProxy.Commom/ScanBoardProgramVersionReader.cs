/*
 * Names a scan board from the program name read from the card, falling back to the module ID.
 */
using Singleton;

namespace SI.MarsProxy.Commom
{
    /// <summary>
    /// 扫描板名称
    /// </summary>
    public class ScanBoardProgramVersionReader : NormalSingleton<ScanBoardProgramVersionReader>
    {
        /// <summary>
        /// 扫描板名称：卡上读到的程序名；无程序名时为模块 ID，无模块时为空
        /// </summary>
        public string GetScanBoardNameByModuleID(ushort moduleId, string softWareName)
        {
            if (!string.IsNullOrWhiteSpace(softWareName))
            {
                return softWareName.Trim();
            }
            // For example, moduleId 0x12A with a blank name gives "0x012A", and moduleId 0 gives
            // an empty string.
            return moduleId == 0 ? "" : string.Format("0x{0:X4}", moduleId);
        }
    }
}
