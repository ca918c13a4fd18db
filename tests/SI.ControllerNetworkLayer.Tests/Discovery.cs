using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// Finds the stand-in's direct controllers as the program does: a scan, then a rescan that reads them.
    /// </summary>
    public static class Discovery
    {
        /// <summary>
        /// Unknown is kept out of All, so no test registers it; it exercises the not-found paths.
        /// </summary>
        public const string Mx = "127.0.0.2", Cx = "127.0.0.3", Locked = "127.0.0.4", Unknown = "127.0.0.99";

        public static readonly string[] All = { Mx, Cx, Locked };

        /// <summary>Both managers hold every direct controller with its cabinets.</summary>
        public static bool Known()
        {
            // `is var` always matches, even on null, so `info?.` must guard a missing record.
            return All.All(ip => EquipmentManagerService.Instance.GetControllerInfo(ip)?.CabinetInfoListAll?.Count > 0
                && XxControllerInfoManagerService.Instance.GetControllerInfo(ip) is var info
                && info?.CabinetInfoListAll?.Count > 0 && !info.IsXCenter && !info.IsUserver);
        }

        /// <summary>Forgets every controller, so that the next scan finds them anew.</summary>
        public static void Forget()
        {
            foreach (var ip in All)
            {
                XxDeviceInfoManagerService.Instance.RemoveDeviceInfo(ip);
            }
            XxControllerInfoManagerService.Instance.Clear();
            EquipmentManagerService.Instance.ClearControllerReceiverCard();
        }

        /// <summary>Direct mode with the controllers known to the program.</summary>
        public static void Direct()
        {
            SelectedEquipmentManager.Instance.IsXCenter = false;
            SelectedEquipmentManager.Instance.IsUServer = false;
            // Up to three rounds, and none at all when every controller is already known.
            for (int attempt = 0; attempt < 3 && !Known(); attempt++)
            {
                Forget();
                XxControllerScanService.Instance.StartScan();
                StandIn.WaitFor(() => All.All(ip => XxDeviceInfoManagerService.Instance.GetDeviceInfo(ip) != null));
                // A second scan reads the controllers the first one registered; a single scan only
                // fills the device records.
                XxControllerScanService.Instance.StartScan();
                StandIn.WaitFor(Known, 10);
            }
            // Stopped so that announcements no longer re-register devices while a test runs.
            XxControllerScanService.Instance.StopScan();
            Assert.IsTrue(Known(), "the direct controllers were not found");
        }
    }
}
