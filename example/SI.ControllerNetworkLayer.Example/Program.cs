/*
 * Runs discovery from the caller's side using the service singletons. It starts a scan and polls
 * until the device list has an entry. After a pause it scans again and polls until as many
 * controllers have a full cabinet list as devices were found. It then prints each controller with
 * its cabinets and stops the scan.
 */
using System;
using System.Linq;
using System.Threading;
using SI.ControllerNetworkLayer;

namespace SI.ControllerNetworkLayer.Example
{
    /// <summary>
    /// The caller's part: find the controllers on the network and print them with their cabinets.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            XxControllerScanService.Instance.StartScan();
            // controllers announce themselves about once a second
            if (!WaitFor(() => XxDeviceInfoManagerService.Instance.DeviceInfoList.Count > 0))
            {
                Console.WriteLine("No controller announced itself.");
                return 1;
            }
            Thread.Sleep(2000);

            // the controllers found are read by the next scan
            XxControllerScanService.Instance.StartScan();
            // This wait's result is not checked, so after its time limit the loop prints whatever
            // controllers are known.
            WaitFor(() => XxControllerInfoManagerService.Instance.ControllerInfoList.Count(c => c.CabinetInfoListAll != null)
                >= XxDeviceInfoManagerService.Instance.DeviceInfoList.Count);

            // Sorting is by IP text, not numerically, so an address ending in 10 sorts before one
            // ending in 9.
            foreach (var controller in XxControllerInfoManagerService.Instance.ControllerInfoList.OrderBy(c => c.ControllerInfo.IpAddress))
            {
                Console.WriteLine("{0} {1} model {2} {3}", controller.ControllerInfo.IpAddress, controller.ControllerInfo.CustomName, controller.ModelId, controller.ConnectionMode);
                // Null lists print as "[]" and 0; for example, shown IDs 1 and 2 out of 5 print
                // "cabinets shown: [1, 2] of 5 in all".
                Console.WriteLine("  cabinets shown: [{0}] of {1} in all",
                    string.Join(", ", controller.CabinetInfoList?.Select(c => c.ID) ?? Enumerable.Empty<ulong>()),
                    controller.CabinetInfoListAll?.Count ?? 0);
            }
            XxControllerScanService.Instance.StopScan();
            return 0;
        }

        /// <summary>
        /// Checks the condition up to 100 times with 100 ms sleeps between checks, about ten
        /// seconds at most. It then calls the condition once more and returns that final value, so
        /// a condition that turns false again returns false.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
