/*
 * Checks discovery in direct mode and the reads that follow it, using the controllers at fixed
 * loopback addresses. A first StartScan only records each announced device in the device manager.
 * A second StartScan reads the devices into both controller managers, which is the condition Known
 * tests. The hardware test reads versions, cards, addresses and the hardware lock. The cabinet
 * test shows that cabinets are read and sorted, while Check refuses every cabinet the licence does
 * not authorize.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode;
using SI.ControllerMode.Enum;
using SI.ControllerMode.Event;
using SI.ControllerMode.NetWork;
using SI.ControllerMode.XxController;
using static SI.ControllerNetworkLayer.Tests.Discovery;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J1-J3: discovery, controller hardware and lock, cabinet reads, in direct mode.
    /// </summary>
    [TestClass]
    public class DiscoveryTests
    {
        [TestMethod]
        public void ScanFindsControllersAndRescanReadsThem()
        {
            // Direct stops the scan once the controllers are known, and Forget then empties the
            // managers, so the scan below has to find everything anew.
            Direct();
            Forget();
            int discovered = 0;
            // Interlocked keeps each increment atomic, whatever thread raises the event.
            System.Action<CustomEvent> handler = e =>
            {
                if (e.EventType == CustomEventEnum.QuickConnectControllerDiscovedComplete) Interlocked.Increment(ref discovered);
            };
            CustomEventCenter.Instance.EventTriggered += handler;
            try
            {
                XxControllerScanService.Instance.StartScan();
                // The first scan fills only the device manager, which is what this wait checks,
                // before any controller-manager read is asserted.
                Assert.IsTrue(StandIn.WaitFor(() => All.All(ip => XxDeviceInfoManagerService.Instance.GetDeviceInfo(ip) != null)));
                var mx = XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx);
                var cx = XxDeviceInfoManagerService.Instance.GetDeviceInfo(Cx);
                Assert.AreEqual(EquipmentConnectionMode.XctrlLocation, mx.ConnectionMode);
                Assert.AreEqual(4097, mx.ModelId);
                Assert.AreEqual(8001, mx.ApiPort);
                Assert.AreEqual(EquipmentConnectionMode.XctrlMenuAndLocation, cx.ConnectionMode);
                Assert.AreEqual(8193, cx.ModelId);

                // Reset so that only events raised by the rescan are counted.
                discovered = 0;
                XxControllerScanService.Instance.StartScan();
                // The rescan reads each controller. Known requires cabinets in both managers, and
                // the custom name and connection mode checked next come from this read.
                Assert.IsTrue(StandIn.WaitFor(Known));
                Assert.IsTrue(discovered > 0);
                Assert.AreEqual("Hall B", XxControllerInfoManagerService.Instance.GetControllerInfo(Cx).ControllerInfo.CustomName);
                Assert.AreEqual(EquipmentConnectionMode.XctrlMenuAndLocation, EquipmentManagerService.Instance.GetControllerInfo(Cx).ConnectionMode);

                // After StopScan, a removed device must stay removed through 1.5 s, which shows
                // that the stopped scan has stopped listening. Starting the scan again brings the
                // device back.
                XxControllerScanService.Instance.StopScan();
                Assert.IsFalse(XxControllerScanService.Instance.IsServiceStarted);
                XxDeviceInfoManagerService.Instance.RemoveDeviceInfo(Mx);
                Thread.Sleep(1500);
                Assert.IsNull(XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx), "a stopped scan still listens");
                XxControllerScanService.Instance.StartScan();
                Assert.IsTrue(StandIn.WaitFor(() => XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx) != null));

                // Sends a datagram without a data field to the port the scan listens on, to show
                // that a malformed datagram does not end the scan.
                using (var udp = new UdpClient())
                {
                    udp.Send(new byte[] { (byte)'{', (byte)'}' }, 2, "127.0.0.1", 54623);   // no data field
                }
                for (int i = 0; i < 2; i++)   // the second round needs an announcement sent after the bad one
                {
                    // Each round removes Mx and waits up to 5 s for an announcement to add it
                    // back. Only the second round is certain to depend on an announcement handled
                    // after the bad datagram.
                    XxDeviceInfoManagerService.Instance.RemoveDeviceInfo(Mx);
                    Assert.IsTrue(StandIn.WaitFor(() => XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx) != null, 5), "a bad datagram ended the scan");
                }
            }
            finally
            {
                XxControllerScanService.Instance.StopScan();
                CustomEventCenter.Instance.EventTriggered -= handler;
            }
        }

        [TestMethod]
        public void HardwareVersionCardsAddressAndLock()
        {
            Direct();
            var mx = XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx);
            var hw = XxControllerHwController.Instance.GetHw(mx);
            Assert.AreEqual("g3.5", hw.Type);
            Assert.AreEqual("MX0001", hw.Sn);
            // GetHw with a null device answers null instead of throwing.
            Assert.IsNull(XxControllerHwController.Instance.GetHw(null));
            Assert.IsTrue(XxControllerHwController.Instance.GetHwVersion(mx));
            // The culture is changed only around the Cx read and restored in finally, so the
            // thread's culture is unchanged for the rest of the run.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");   // "1.0" reads as 10 where the dot groups digits
            try
            {
                Assert.IsFalse(XxControllerHwController.Instance.GetHwVersion(XxDeviceInfoManagerService.Instance.GetDeviceInfo(Cx)), "V1.0 has no output card info");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Cards come back in slot order, 1 then 2.
            CollectionAssert.AreEqual(new[] { 1, 2 }, XxControllerHwController.Instance.GetHwCards(mx).Select(c => c.SlotId).ToList());
            Assert.AreEqual(Mx, XxControllerHwController.Instance.GetHwIpAddress(Mx).Address);
            Assert.IsNull(XxControllerHwController.Instance.GetHwIpAddress(Unknown));

            Assert.IsNotNull(XxControllerHwController.Instance.SetHwLock(Cx, HwlockMode.Query));
            // Locking Cx records this machine as the holder. Locked reads 1, the holder IP is one
            // of the local IPv4 addresses, and the manager's stored lock state shows the same IP.
            var locked = XxControllerHwController.Instance.SetHwLock(Cx, HwlockMode.Lock);
            Assert.AreEqual(1, locked.Locked);
            CollectionAssert.Contains(NetWorkOperUtils.GetLocalIpV4List(), locked.Ip);
            Assert.AreEqual(locked.Ip, XxControllerInfoManagerService.Instance.GetLockState(Cx).Ip);
            Assert.IsNull(XxControllerHwController.Instance.SetHwLock(Unknown, HwlockMode.Query));

            // Locked is held by 192.0.2.1. A lock request answers with that holder's IP, so the
            // lock stays where it was.
            var other = XxControllerInfoManagerService.Instance.GetLockState(Locked);
            Assert.AreEqual("192.0.2.1", other.Ip);
            Assert.AreEqual(other.Ip, XxControllerHwController.Instance.SetHwLock(Locked, HwlockMode.Lock).Ip, "a held lock is not taken");
        }

        [TestMethod]
        public void CabinetsAreReadSortedAndCheckedButNoneShown()
        {
            Direct();
            // GetCabinet is compared as a set, while the lists in XxControllerInfo below are
            // compared in order, so the test requires sorting only of those lists.
            CollectionAssert.AreEquivalent(new ulong[] { 10, 20, 30 }, XxControllerCabinetController.Instance.GetCabinet(Mx).Select(c => c.ID).ToList());
            Assert.AreEqual("4.6.1", XxControllerCabinetController.Instance.GetCabinetBaseinfo(Mx)[0].UserVer);
            Assert.IsNull(XxControllerCabinetController.Instance.GetCabinet(Unknown));
            Assert.IsNull(XxControllerCabinetController.Instance.GetCabinetBaseinfo(Unknown));

            Assert.IsTrue(XxControllerInfoManagerService.Instance.GetXxControllerHwInfo(XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx), out XxControllerInfo info));
            CollectionAssert.AreEqual(new ulong[] { 10, 20, 30 }, info.CabinetInfoListAll.Select(c => c.ID).ToList());
            CollectionAssert.AreEqual(new ulong[] { 10, 20, 30 }, info.CabinetBaseinfoListAll.Select(c => c.Id).ToList());
            // All three cabinets reach the ...All lists, but the filtered lists stay empty.
            Assert.AreEqual(0, info.CabinetInfoList.Count, "the licence authorizes no cabinet");
            Assert.AreEqual(0, info.CabinetBaseinfoList.Count);

            // Check refuses an unauthorized cabinet and an unknown IP, and it accepts an empty
            // list.
            Assert.IsFalse(XxControllerInfoManagerService.Instance.Check(Mx, new List<ulong> { 10 }), "a cabinet of the controller, not authorized");
            Assert.IsTrue(XxControllerInfoManagerService.Instance.Check(Mx, new List<ulong>()));
            Assert.IsFalse(XxControllerInfoManagerService.Instance.Check(Unknown, new List<ulong> { 10 }));
        }
    }
}
