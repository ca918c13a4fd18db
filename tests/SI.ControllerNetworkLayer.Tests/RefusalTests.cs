/*
 * Checks that commands are refused before anything is sent. This covers an IP that no manager
 * knows, a controller that was announced but not yet read, and a controller whose hardware lock
 * another host holds. Each refusal is an answer of false, null or an empty string. Where the
 * controller's state is read afterwards, it must be unchanged.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using SI.ControllerMode.XxController;
using static SI.ControllerNetworkLayer.Tests.Discovery;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// The refusals that the commands check before they send anything.
    /// </summary>
    [TestClass]
    public class RefusalTests
    {
        private static readonly XxControllerCabinetController Cabinets = XxControllerCabinetController.Instance;
        private static readonly XxControllerSelfTestToolController Tool = XxControllerSelfTestToolController.Instance;
        private static readonly List<ulong> Ids = new List<ulong> { 1 };

        [TestMethod]
        public void UnknownIp()
        {
            // Direct makes the known controllers ready, so the refusals below depend only on the
            // unknown IP.
            Direct();
            Assert.IsFalse(Cabinets.MxPutCabinetRvCardBinAsync(Unknown, Ids, "AA"));
            Assert.IsFalse(Cabinets.PutReceiverCardUpdate(Unknown, Ids, 1, new byte[1]));
            Assert.IsFalse(Cabinets.MxPostCabinetStateOpWithLock(Unknown, 1));
            Assert.IsFalse(Cabinets.SetControlURL(Unknown, "{}", "/api/v1/x"));
            Assert.IsNull(Cabinets.RequestGet<object>(Unknown, "/api/v1/x"));
            Assert.IsFalse(Cabinets.RequestPost<object>(Unknown, "/api/v1/x", "{}"));
            Assert.AreEqual("", Tool.GetV1(Unknown, new SelfTestReadRequestV1(0, 0, 0, 1, 0, 0)));
            Assert.IsFalse(Tool.WriteCardV1(Unknown, new SelfTestWriteRequestCard(0, 0, 0, new byte[1], 0, false)));
        }

        [TestMethod]
        public void ControllerNotKnownYet()
        {
            // Forget and a single scan leave Mx only in the device manager. No rescan reads it, so
            // neither controller manager has it.
            Forget();
            XxControllerScanService.Instance.StartScan();
            try
            {
                // announced and found, not yet read by a rescan
                Assert.IsTrue(StandIn.WaitFor(() => XxDeviceInfoManagerService.Instance.GetDeviceInfo(Mx) != null));
                // StandIn.Refused also compares the state of Mx before and after, so a command
                // that wrote anything fails the test even if it answered false.
                StandIn.Refused(Mx, () => Cabinets.PutSolid(Mx, new List<ulong> { 10 }), () => Cabinets.MxPostCabinetStateOp(Mx, 1),
                    () => Tool.WriteV1(Mx, new SelfTestWriteRequestV1(0, 0, 0, new byte[1], 0, false)));
            }
            finally
            {
                XxControllerScanService.Instance.StopScan();
            }
        }

        [TestMethod]
        public void ControllerLockedByAnotherHost()
        {
            Direct();
            Assert.IsFalse(Cabinets.MxPostCabinetStateOpWithLock(Locked, 1));
            Assert.IsFalse(Cabinets.MxPostCabinetStateOp(Locked, 1));
            Assert.IsNull(Cabinets.RequestPut<object>(Locked, "/api/v1/x", "{}"));
            Assert.AreEqual("", Tool.GetCardV1(Locked, new SelfTestReadRequestCard(0, 0, 0, 1, 0, 0)));
            // stateOp on the locked controller is still JSON null, so neither state operation
            // reached it.
            Assert.AreEqual(JTokenType.Null, StandIn.State(Locked)["stateOp"].Type);
        }
    }
}
