/*
 * Exercises the X-Center path of the controller layer. Before each test, Connect puts
 * SelectedEquipmentManager into X-Center mode with Mx selected, then connects every controller
 * that XCenterService lists, including M3. Tests read hardware info, cabinets and card memory
 * through XCenterService or through the IsXCenter branches of the shared controller singletons.
 * Commands are then checked in the per-address JObject from StandIn.State. Commands grouped into
 * StandIn.Refused calls are passed together with the Mx address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode;
using SI.ControllerMode.Enum;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.XCenter;
using SI.ControllerNetworkLayer.XCenter;
using static SI.ControllerNetworkLayer.Tests.Discovery;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J12: the controllers behind X-Center, through XCenterService and the IsXCenter branches.
    /// </summary>
    [TestClass]
    public class XCenterTests
    {
        /// <summary>
        /// M3 is written as the controller list reports it, in a form unlike the addresses imported
        /// from Discovery.
        /// </summary>
        private const string M3 = "M3/COM3";
        private static readonly XCenterService Service = XCenterService.Instance;

        /// <summary>
        /// First throws when no listed controller has the address, so an unexpected list fails the
        /// test at the lookup.
        /// </summary>
        private static ControllerXCenter Find(string ip) => Service.ControllerXCenters.First(c => c.Ip == ip);


        [TestInitialize]
        public void Connect()
        {
            // Both mode flags are set explicitly because UServerTests sets them the other way on
            // the same singleton.
            SelectedEquipmentManager.Instance.IsUServer = false;
            SelectedEquipmentManager.Instance.IsXCenter = true;
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<SelectedEquipment> { new SelectedEquipment { IpAddress = Mx } };
            XxControllerInfoService.Instance.ComplateConnectAllXCenterController(Service.GetControllerList(), Mx);
        }

        [TestMethod]
        public void ControllerListAndHardwareInfo()
        {
            // The list must hold exactly these four addresses, in any order.
            CollectionAssert.AreEquivalent(new[] { Mx, Cx, Locked, M3 }, Service.GetControllerList().Select(c => c.Ip).ToList());

            // With the last argument true the cabinets are fetched too; with false, as below,
            // CabinetInfoListAll stays null.
            Assert.IsTrue(Service.GetXxControllerHwInfo(Find(Cx), out XxControllerInfo cx, true));
            Assert.IsTrue(cx.IsXCenter);
            Assert.AreEqual(EquipmentConnectionMode.MCTRL600OrMCTRL660, cx.ConnectionMode);
            Assert.AreEqual("Hall B", cx.ControllerInfo.CustomName);
            CollectionAssert.AreEqual(new ulong[] { 100, 200 }, cx.CabinetInfoListAll.Select(c => c.ID).ToList());
            Assert.AreEqual(0, cx.CabinetInfoList.Count, "the licence authorizes no cabinet");
            // A Locked value of 1 is expected after reading hardware info through X-Center.
            Assert.AreEqual(1, cx.LockState.Locked, "X-Center locks the controller for this host");
            Assert.IsTrue(Service.GetXxControllerHwInfo(Find(Cx), out cx, false));
            Assert.IsNull(cx.CabinetInfoListAll);

            Assert.IsTrue(Service.GetXxControllerHwInfo(Find(M3), out XxControllerInfo m3, false));
            Assert.AreEqual(EquipmentConnectionMode.M3Controller, m3.ConnectionMode);
            Assert.IsNull(m3.CabinetInfoListAll);
            // M3's info is registered before the send-card write and the later full read;
            // ReadsThroughXCenter repeats this order.
            XxControllerInfoManagerService.Instance.AddControllerInfo(m3);
            Assert.IsTrue(Service.SendcardWriteData(M3, new SelfTestWriteRequestCard(0, 0, 0x04010024, new byte[] { 1, 2, 3, 4 }, 0, false), 3000));
            Assert.IsTrue(Service.GetXxControllerHwInfo(Find(M3), out m3, true));
            StringAssert.EndsWith(m3.ControllerInfo.HwVersion, " V1.2.3.4");
            // Cabinets 5 and 7 are the ids used below for display params and the rcfgx2 read.
            CollectionAssert.AreEqual(new ulong[] { 5, 7 }, m3.CabinetBaseinfoListAll.Select(c => c.Id).ToList());
        }

        [TestMethod]
        public void ConnectAllXCenterControllers()
        {
            var known = EquipmentManagerService.Instance.ControllerInfoList;
            CollectionAssert.AreEquivalent(new[] { Mx, Cx, Locked, M3 }, known.Select(c => c.ControllerInfo.IpAddress).ToList());
            Assert.IsTrue(known.All(c => c.IsXCenter));
            // Only the selected Mx is connected with its three cabinets, while Cx keeps
            // CabinetInfoListAll null.
            Assert.AreEqual(3, XxControllerInfoManagerService.Instance.GetControllerInfo(Mx).CabinetInfoListAll.Count, "the named controller with its cabinets");
            Assert.IsNull(XxControllerInfoManagerService.Instance.GetControllerInfo(Cx).CabinetInfoListAll);
        }

        [TestMethod]
        public void ReadsThroughXCenter()
        {
            CollectionAssert.AreEquivalent(new ulong[] { 10, 20, 30 }, Service.GetCabinet(Find(Mx)).Select(c => c.ID).ToList());
            Assert.AreEqual(3, Service.GetCabinetBaseinfo(Find(Mx)).Count);
            Service.GetXxControllerHwInfo(Find(M3), out XxControllerInfo m3, true);
            XxControllerInfoManagerService.Instance.AddControllerInfo(m3);
            Assert.AreEqual(1, Service.GetXServerDisplayParams(M3).Single(p => p.Id == 7).ScanDirection);
            Assert.AreEqual("<rcfgx2 id=\"5\"/>", Service.GetCabinetBinRcfgx2(Find(M3), new List<ulong> { 5 }).Single().Rcfgx2);

            // GetRunlineTable yields the UTF-8 bytes of the text, and ParseRunlineTable turns that
            // table back into the same text.
            var table = Service.GetRunlineTable("<runline a=\"1\"/>");
            CollectionAssert.AreEqual(Encoding.UTF8.GetBytes("<runline a=\"1\"/>"), table);
            Assert.AreEqual("<runline a=\"1\"/>", Service.ParseRunlineTable(new byte[] { 1, 2 }, table));

            // The send-card pair uses 0x100 and the plain pair 0x200, so each read sees only its
            // own one-byte write.
            Assert.IsTrue(Service.SendcardWriteData(Mx, new SelfTestWriteRequestCard(1, 0, 0x100, new byte[] { 7 }, 0, false), 3000));
            Assert.AreEqual("Bw==", Service.SendcardReadData(Mx, new SelfTestReadRequestCard(1, 0, 0x100, 1, 0, 0)));
            Assert.IsTrue(Service.WriteData(Mx, new SelfTestWriteRequestCard(1, 2, 0x200, new byte[] { 8 }, 0, false), 3000));
            Assert.AreEqual("CA==", Service.ReadData(Mx, new SelfTestReadRequestCard(1, 2, 0x200, 1, 0, 0)));
            Assert.AreEqual(1, Service.SetHwLock(Mx, HwlockMode.Query).Locked);
        }

        [TestMethod]
        public void CommandsThroughXCenter()
        {
            // The four cabinet commands to Mx are handed together to StandIn.Refused.
            StandIn.Refused(Mx, () => Service.MxPutBinAsyncXCenter(Mx, new List<ulong> { 10 }, "QkFE"),
                () => Service.PutReceiverCardUpdate(Mx, new List<ulong> { 20 }, 5, new byte[] { 5, 5 }),
                () => Service.PutSolid(Mx, new List<ulong> { 30 }), () => Service.PutReboot(Mx, new List<ulong> { 30 }));
            // The remaining commands must succeed and leave stateOp 2, a position reset for
            // cabinet 20, and the JSON body stored under its path in Mx's state.
            Assert.IsTrue(Service.MxPostCabinetStateOp(Mx, 2));
            Assert.IsTrue(Service.MxPostCabinetLocation(Mx, 20, true));
            Assert.IsTrue(Service.MxPutData(Mx, "{\"mode\":\"xc\"}", "/api/v1/device/screen/mode"));
            var state = StandIn.State(Mx);
            Assert.AreEqual(2, (int)state["stateOp"]);
            Assert.IsTrue((bool)state["positionReset"]["20"]);
            Assert.AreEqual("xc", (string)state["paths"]["/api/v1/device/screen/mode"]["mode"]);
            // Writing to Cx checks that the body lands in Cx's state, even though Mx is the
            // selected controller.
            Assert.IsTrue(Service.MxPutData(Cx, "{\"mode\":\"cx\"}", "/api/v1/device/screen/mode"));
            Assert.AreEqual("cx", (string)StandIn.State(Cx)["paths"]["/api/v1/device/screen/mode"]["mode"], "the controller named, not the first selected");
            // An address outside the listed controllers makes PutReboot return false.
            Assert.IsFalse(Service.PutReboot(Unknown, new List<ulong> { 1 }), "unknown controller");
        }

        [TestMethod]
        public void IsXCenterBranchesOfTheControllers()
        {
            var cabinets = XxControllerCabinetController.Instance;
            StandIn.Refused(Mx, () => cabinets.PutSolid(Mx, new List<ulong> { 20 }), () => cabinets.PutReboot(Mx, new List<ulong> { 20 }),
                () => cabinets.PutReceiverCardUpdate(Mx, new List<ulong> { 10 }, 6, new byte[] { 6 }));
            // The WithLock state op and SetControlURL go through the IsXCenter branch of
            // XxControllerCabinetController and are checked in Mx's state below.
            Assert.IsTrue(cabinets.MxPostCabinetStateOpWithLock(Mx, 3));
            Assert.IsTrue(cabinets.SetControlURL(Mx, "{\"on\":true}", "/api/v1/device/screen/power"));
            var state = StandIn.State(Mx);
            Assert.AreEqual(3, (int)state["stateOp"]);
            Assert.IsTrue((bool)state["paths"]["/api/v1/device/screen/power"]["on"]);

            var tool = XxControllerSelfTestToolController.Instance;
            Assert.IsTrue(Service.WriteData(Mx, new SelfTestWriteRequestCard(3, 1, 0x300, new byte[] { 3 }, 0, false), 3000));
            // GetV1 and GetCardV1 both read the byte written at 0x300 and must return the same
            // string.
            Assert.AreEqual("Aw==", tool.GetV1(Mx, new SelfTestReadRequestV1(3, 1, 0x300, 1, 0, 0)));
            Assert.AreEqual("Aw==", tool.GetCardV1(Mx, new SelfTestReadRequestCard(3, 1, 0x300, 1, 0, 0)));

            // GetHwVersion is called with null and must still return true.
            Assert.IsTrue(XxControllerHwController.Instance.GetHwVersion(null));
            Assert.AreEqual(1, XxControllerHwController.Instance.SetHwLock(Mx, HwlockMode.Query).Locked);
        }
    }
}
