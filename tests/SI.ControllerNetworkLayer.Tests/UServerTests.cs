/*
 * Exercises the U-Server path of the controller layer. Before each test, Connect puts
 * SelectedEquipmentManager into U-Server mode with U1 as the only selected address, then connects
 * every controller that UServerService lists. Tests either read controller details back through
 * the services or send commands and check their effects in the JObject that StandIn.State returns
 * for U1. The managers and services are singletons whose state outlives a single test, so the
 * checks on cabinet 9001 accept any count of at least one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.UServer;
using SI.ControllerNetworkLayer.UServer;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J14: the controllers behind U-Server, through UServerService and the IsUServer branches.
    /// </summary>
    [TestClass]
    public class UServerTests
    {
        /// <summary>
        /// U1 is the selected controller; U2 is listed by the service but never selected, which
        /// ConnectAllUServerControllers relies on.
        /// </summary>
        private const string U1 = "127.0.0.5", U2 = "127.0.0.6";
        private static readonly UServerService Service = UServerService.Instance;

        /// <summary>
        /// Reads the recorded state for U1 on port 8080, so call it only after the commands whose
        /// effects are asserted.
        /// </summary>
        private static JObject State() => StandIn.State(U1, 8080);

        [TestInitialize]
        public void Connect()
        {
            // Both mode flags are set explicitly because XCenterTests sets them the other way on
            // the same singleton.
            SelectedEquipmentManager.Instance.IsXCenter = false;
            SelectedEquipmentManager.Instance.IsUServer = true;
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<SelectedEquipment> { new SelectedEquipment { IpAddress = U1 } };
            // Connects every listed controller while naming U1, so only U1 should end up with full
            // cabinet details.
            XxControllerInfoService.Instance.ComplateConnectAllUServerController(Service.GetControllerList(), U1);
        }

        [TestMethod]
        public void ControllersWithTokensAndTheirCards()
        {
            // Every listed controller must already hold a token, since each command below sends
            // one.
            Assert.IsTrue(Service.ControllerUServers.All(c => !string.IsNullOrEmpty(c.Token)));
            var controller = Service.GetControllerCards(Service.ControllerUServers.First(c => c.ip == U1));
            Assert.IsTrue(controller.IsUserver);
            Assert.AreEqual(EquipmentConnectionMode.XX1000DesktopUServer, controller.ConnectionMode);
            Assert.AreEqual("Desk U1", controller.ControllerInfo.CustomName);
            CollectionAssert.AreEqual(new[] { 1, 2 }, controller.ControllerInfo.CardsInfo.Select(c => c.SlotId).ToList());
            CollectionAssert.AreEqual(new ulong[] { 9001, 9002 }, controller.CabinetInfoListAll.Select(c => c.ID).ToList());
            CollectionAssert.AreEqual(new ulong[] { 9001, 9002 }, controller.CabinetBaseinfoListAll.Select(c => c.Id).ToList());
            // CabinetInfoListAll and CabinetBaseinfoListAll hold both cabinets, while
            // CabinetInfoList stays empty because the licence authorizes none.
            Assert.AreEqual(0, controller.CabinetInfoList.Count, "the licence authorizes no cabinet");
        }

        [TestMethod]
        public void ConnectAllUServerControllers()
        {
            // U2 appears in UServerControllerList yet has no entry in EquipmentManagerService,
            // because only the selected U1 is connected with its cabinets.
            Assert.AreEqual(2, EquipmentManagerService.Instance.GetControllerInfo(U1).CabinetInfoListAll.Count);
            Assert.IsNotNull(XxControllerInfoManagerService.Instance.GetControllerInfo(U1));
            Assert.IsNull(EquipmentManagerService.Instance.GetControllerInfo(U2));
            Assert.IsTrue(EquipmentManagerService.Instance.UServerControllerList.Any(c => c.ip == U2));
        }

        [TestMethod]
        public void CommandsToTheSelectedController()
        {
            var ids = new List<ulong> { 9002 };
            // Each cabinet command targets 9002 on U1 and must report success before the state is
            // read below.
            Assert.IsTrue(Service.MxPutBinAsyncUServer(U1, ids, "QklO"));
            Assert.IsTrue(Service.PutSolid(U1, ids));
            Assert.IsTrue(Service.PutReboot(U1, ids));
            Assert.IsTrue(Service.MxPostCabinetStateOp(U1));
            // SetFrame and DynamicBoosterUserver take no address, so their values are checked in
            // the first syncLock and dynamicBooster entries of U1's state.
            Assert.IsTrue(Service.SetFrame(50));
            Assert.IsTrue(Service.DynamicBoosterUserver(true, 3));
            Assert.IsTrue(UServerAPI.Instance.MxPUTGammaUserver(Service.ControllerUServers.First(c => c.ip == U1), 2.2f));
            Assert.IsTrue(Service.WriteData(U1, new SelfTestWriteUServer(0, 1, 0x400, 0, new byte[] { 4, 2 })));
            // Reads three bytes from 0x400, just written with two, and pins the exact string
            // GetData returns.
            Assert.AreEqual("BAIA", Service.GetData(U1, new SelfTestReadUServer(0, 1, 0x400, 0, 3)));
            var state = State();
            Assert.AreEqual("QklO", (string)state["bins"]["9002"]);
            Assert.AreEqual(1, (int)state["solid"]["9002"]);
            Assert.AreEqual(1, (int)state["reboot"]["9002"]);
            CollectionAssert.AreEqual(new[] { 1, 2 }, state["refresh"].Select(s => (int)s).ToList());
            Assert.AreEqual(50, (float)state["syncLock"][0]["frameRate"]);
            Assert.AreEqual(3, (int)state["dynamicBooster"][0]["level"]);
            Assert.AreEqual(2.2f, (float)state["gamma"]);
            // Cabinet 1 is neither 9001 nor 9002, so PutSolid must fail for it.
            Assert.IsFalse(Service.PutSolid(U1, new List<ulong> { 1 }), "a cabinet not on the controller");
        }

        [TestMethod]
        public void FirmwareUpgradeWaitsForEveryCabinet()
        {
            Assert.IsTrue(Service.PutReceiverCardUpdate(U1, new List<ulong> { 9001, 9002 }, 17, new byte[] { 1, 7 }));
            // Firmware is recorded per cabinet under a "cabinet/17" key, checked here for 9002.
            Assert.AreEqual("AQc=", (string)State()["firmware"]["9002/17"]);
        }

        [TestMethod]
        public void IsUServerBranchesOfTheControllers()
        {
            var cabinets = XxControllerCabinetController.Instance;
            Assert.IsTrue(cabinets.PutSolid(U1, new List<ulong> { 9001 }));
            Assert.IsTrue(cabinets.PutReboot(U1, new List<ulong> { 9001 }));
            Assert.IsTrue(cabinets.MxPostCabinetStateOpWithLock(U1, 1));
            Assert.IsTrue(cabinets.MxPostCabinetStateOp(U1, 1));
            Assert.IsTrue(Service.WriteData(U1, new SelfTestWriteUServer(1, 0, 0x500, 0, new byte[] { 5 })));
            // GetV1 reads back the byte WriteData stored at 0x500, so its U-Server branch reaches
            // the same memory.
            Assert.AreEqual("BQ==", XxControllerSelfTestToolController.Instance.GetV1(U1, new SelfTestReadRequestV1(1, 0, 0x500, 1, 0, 0)));
            var state = State();
            Assert.IsTrue((int)state["solid"]["9001"] >= 1);
            Assert.IsTrue((int)state["reboot"]["9001"] >= 1);
        }

        [TestMethod]
        public void WrongTokenIsRefused()
        {
            var real = Service.ControllerUServers.First(c => c.ip == U1);
            // The forged copy keeps the real address and protocols, so only the token differs from
            // a working controller.
            var forged = new ControllerUServer { ip = real.ip, protocols = real.protocols, Token = "forged" };
            Assert.IsNull(UServerAPI.Instance.GetDetail(forged));
            Assert.IsFalse(UServerAPI.Instance.MxPutSolidUServer(forged, new List<ulong> { 9001 }));
            // A null token must be refused just like a wrong one.
            forged.Token = null;
            Assert.IsNull(UServerAPI.Instance.GetDetail(forged));
        }
    }
}
