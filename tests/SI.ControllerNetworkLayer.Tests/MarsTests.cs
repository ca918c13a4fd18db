/*
 * Builds Mars controllers and their scan boards by writing register contents through
 * LCTMarsServerProxy, then calls ComplateConnectAllControllerEventHandler and checks what
 * EquipmentManagerService holds. Card lays out one scan board, and the handler reads the version,
 * link-state and card registers back. Boards are kept only on linked ports, or on the first four
 * ports of each H-series sender, and only for the controller named by its port name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode;
using SI.ControllerMode.Device;
using SI.MarsProxy.Mars;
using SI.MarsProxy.Mode;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J15: Mars controllers on a serial line and their scan boards, read register by register.
    /// </summary>
    [TestClass]
    public class MarsTests
    {
        private static readonly LCTMarsServerProxy Proxy = LCTMarsServerProxy.Instance;

        /// <summary>A scan board's registers: module id, SN and program name, and the cabinet region (0x5A marks it filled).</summary>
        private static void Card(Equipment equipment, byte sender, byte port, ushort index, ushort moduleId, string name = "", string manufacture = null, string cabType = null)
        {
            // The module id is written low byte first, so 0x1234 is written as 0x34, 0x12 and
            // reads back as BasicProp.ModelId 0x1234.
            Proxy.WriteData(new[] { (byte)moduleId, (byte)(moduleId >> 8) }, 0x00000000, equipment, port, index, sender);
            // Bytes four to seven become UserVer, so index 0 gives 12.34.ab.0. The ASCII name
            // after them becomes RvCardName.
            var sn = new byte[] { 0, 0, 0, 0, 0x12, 0x34, 0xab, (byte)index }.Concat(Encoding.ASCII.GetBytes(name)).ToArray();
            Proxy.WriteData(sn, 0x08000000, equipment, port, index, sender);
            if (manufacture != null)
            {
                var cabinet = new byte[0xE0];
                cabinet[0] = 0x5A;
                // Manufacture and CabType sit in space-padded 0x20-byte fields at 0xA0 and 0xC0 of
                // the region.
                Encoding.ASCII.GetBytes(manufacture.PadRight(0x20)).CopyTo(cabinet, 0xA0);
                Encoding.ASCII.GetBytes(cabType.PadRight(0x20)).CopyTo(cabinet, 0xC0);
                Proxy.WriteData(cabinet, 0x06000200, equipment, port, index, sender);
            }
        }

        /// <summary>
        /// Matches boards by the port name held as the controller's IpAddress and orders them by
        /// Id2, which has the form name_sender_port_index.
        /// </summary>
        private static List<MarsControllerEquipment> Boards(string name) =>
            EquipmentManagerService.Instance.ScanBoardList.Where(b => b.ControllerInfo.ControllerInfo.IpAddress == name).OrderBy(b => b.Id2).ToList();

        [TestMethod]
        public void NamedControllerWithItsScanBoardsOnLinkedPorts()
        {
            var named = new Equipment { PortName = "COM3", ModelId = 0x0320, ModuleID = "0", Count = 1 };
            var other = new Equipment { PortName = "COM4", ModelId = 0x0100, ModuleID = "0", Count = 1 };
            // The four version bytes 4, 1, 0, 7 read back as HwVersion Unknown V4.1.0.7.
            Proxy.WriteData(new byte[] { 4, 1, 0, 7 }, 0x04100004, named);
            var links = new byte[512];
            links[31] = 0b0101;    // ports 0 and 2
            links[295] = 0b1000;   // port 15, no card there
            // A card on an unlinked port, such as port 1, is not read. A linked port without a
            // card, such as port 2 or 15, gives no board.
            Proxy.WriteData(links, 0x02000000, named);
            Proxy.WriteData(new byte[] { 0b0001, 0, 0, 0 }, 0x02010000, named);   // port 16
            Card(named, 0, 0, 0, 0x1234, "A10s_V4.6", "SI", "CB500");
            Card(named, 0, 0, 1, 0x1235);   // its cabinet region does not read
            Card(named, 0, 0, 2, 0x1239);
            Card(named, 0, 1, 0, 0x1236, "not linked");
            Card(named, 0, 16, 0, 0x1237, "B20");
            Card(other, 0, 0, 0, 0x1238, "not named");

            // Only COM3 is named, so COM4 gets a controller entry, but none of its cards are read.
            XxControllerInfoService.Instance.ComplateConnectAllControllerEventHandler(new List<Equipment> { named, other }, "COM3");

            var controller = EquipmentManagerService.Instance.GetControllerInfo("COM3");
            Assert.AreEqual(EquipmentConnectionMode.Mars, controller.ConnectionMode);
            Assert.AreEqual("Unknown V4.1.0.7", controller.ControllerInfo.HwVersion);
            var boards = Boards("COM3");
            CollectionAssert.AreEqual(new[] { "COM3_0_0_0", "COM3_0_0_1", "COM3_0_0_2", "COM3_0_16_0" }, boards.Select(b => b.Id2).ToList());
            Assert.AreEqual(0x1234, boards[0].BasicProp.ModelId);
            Assert.AreEqual("12.34.ab.0", boards[0].BasicProp.UserVer);
            Assert.AreEqual("A10s_V4.6", boards[0].CabinetInfo.RvCardName);
            Assert.AreEqual("SI", boards[0].CabinetInfo.Manufacture);
            Assert.AreEqual("CB500", boards[0].CabinetInfo.CabType);
            // Index 1 has no filled cabinet region, so its name falls back to the module id in
            // hex, and both cabinet fields read unknown.
            Assert.AreEqual("0x1235", boards[1].CabinetInfo.RvCardName);
            Assert.AreEqual("unknown", boards[1].CabinetInfo.Manufacture);
            Assert.AreEqual("unknown", boards[1].CabinetInfo.CabType);
            Assert.AreEqual(1u, boards[1].CabinetInfo.Index);
            Assert.AreEqual(16, boards[3].CabinetInfo.OutputId);
            Assert.AreEqual(0, boards[3].SenderIndex);

            Assert.AreEqual(EquipmentConnectionMode.Mars, EquipmentManagerService.Instance.GetControllerInfo("COM4").ConnectionMode);
            Assert.AreEqual(0, Boards("COM4").Count, "only the named controller's cards are read");
            Assert.IsFalse(Proxy.IsEquipsForeach);
        }

        [TestMethod]
        public void HSeriesReadsEveryPortOfEverySenderAndAFailedLinkReadGivesNoBoards()
        {
            // Count 2 gives senders 0 and 1. No link state is written, yet the cards on ports
            // inside the first four are read, while port 5 is skipped.
            var hSeries = new Equipment { PortName = "COM5", ModelId = 0x0301, ModuleID = "0", Count = 2 };
            Card(hSeries, 0, 0, 0, 0x2001, "H0");
            Card(hSeries, 1, 3, 0, 0x2002, "H1");
            Card(hSeries, 1, 5, 0, 0x2003, "beyond the 4 ports");
            var silent = new Equipment { PortName = "COM6", ModelId = 0x0100, ModuleID = "0", Count = 1 };
            // COM6 has a card but no link-state registers, so the controller is kept with no
            // boards.
            Card(silent, 0, 0, 0, 0x2004, "no link state");

            XxControllerInfoService.Instance.ComplateConnectAllControllerEventHandler(new List<Equipment> { hSeries }, "COM5");
            XxControllerInfoService.Instance.ComplateConnectAllControllerEventHandler(new List<Equipment> { silent }, "COM6");

            var boards = Boards("COM5");
            CollectionAssert.AreEqual(new[] { "COM5_0_0_0", "COM5_1_3_0" }, boards.Select(b => b.Id2).ToList());
            Assert.AreEqual(1, boards[1].SenderIndex);
            // HwVersion is null because no version register was written for COM5.
            Assert.IsNull(EquipmentManagerService.Instance.GetControllerInfo("COM5").ControllerInfo.HwVersion, "no version register");
            Assert.IsNotNull(EquipmentManagerService.Instance.GetControllerInfo("COM6"));
            Assert.AreEqual(0, Boards("COM6").Count);
        }
    }
}
