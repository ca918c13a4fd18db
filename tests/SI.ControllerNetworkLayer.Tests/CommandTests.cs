/*
 * Drives cabinet, URL and register commands against the direct controllers and checks each one
 * through the controller's own state, read back with StandIn.State. Init calls Direct before every
 * test, so both managers know the controllers before any command runs. Commands passed to
 * StandIn.Refused must answer false and leave that state unchanged. The other commands change the
 * state, and the test reads the change back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.SelfTestDoor;
using static SI.ControllerNetworkLayer.Tests.Discovery;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J4-J11: commands to a controller in direct mode. Those that Check guards end at the licence,
    /// which authorizes no cabinet; the others change the stand-in's state.
    /// </summary>
    [TestClass]
    public class CommandTests
    {
        private static readonly XxControllerCabinetController Cabinets = XxControllerCabinetController.Instance;
        private static readonly XxControllerSelfTestToolController Tool = XxControllerSelfTestToolController.Instance;

        [TestInitialize]
        public void Init()
        {
            // Runs before each test, so no test depends on an earlier one having found the
            // controllers. Direct retries the scan up to three times and fails the test if the
            // controllers stay unknown.
            Direct();
        }

        [TestMethod]
        public void WriteReceivingCardBin()
        {
            StandIn.Refused(Mx, () => Cabinets.MxPutCabinetRvCardBinAsync(Mx, new List<ulong> { 10, 20 }, "AAEC"));
        }

        [TestMethod]
        public void UpdateReceivingCardFirmware()
        {
            // a firmware that reads as JSON: the stand-in would keep it at its path, were it sent
            var firmware = System.Text.Encoding.UTF8.GetBytes("{\"firmware\":33}");
            StandIn.Refused(Mx, () => Cabinets.PutReceiverCardUpdate(Mx, new List<ulong> { 10, 30 }, 33, firmware));
        }

        [TestMethod]
        public void CabinetStateOperation()
        {
            // The locking form writes the operation, so stateOp reads 1 afterwards. The plain form
            // with 0 still answers true, yet stateOp stays 1, which shows that form changes
            // nothing on the controller.
            Assert.IsTrue(Cabinets.MxPostCabinetStateOpWithLock(Mx, 1));
            Assert.AreEqual(1, (int)StandIn.State(Mx)["stateOp"]);
            Assert.IsTrue(Cabinets.MxPostCabinetStateOp(Mx, 0), "the other form only checks");
            Assert.AreEqual(1, (int)StandIn.State(Mx)["stateOp"]);
        }

        [TestMethod]
        public void SolidifyAndReboot()
        {
            StandIn.Refused(Mx, () => Cabinets.PutSolid(Mx, new List<ulong> { 10 }), () => Cabinets.PutReboot(Mx, new List<ulong> { 10, 20 }));
        }

        [TestMethod]
        public void PreStoredImageModeAndUpload()
        {
            // Any existing file will do as the image, and the test assembly's own path exists
            // while it runs.
            var image = typeof(CommandTests).Assembly.Location;
            StandIn.Refused(Mx, () => Cabinets.PutCabinetPreStoreImage(Mx, new List<ulong> { 20 }, 2, 1),
                () => Cabinets.PostCabinetPreStoreImage(Mx, new List<ulong> { 20, 30 }, 3, image));
        }

        [TestMethod]
        public void PutGetPostDeleteAnyUrl()
        {
            const string url = "/api/v1/device/screen/brightness";
            // The body set here, value 40, comes back through RequestGet. RequestPut answers with
            // the body as it stands after the put, value 60.
            Assert.IsTrue(Cabinets.SetControlURL(Mx, "{\"value\":40}", url));
            Assert.AreEqual(40, (int)Cabinets.RequestGet<JObject>(Mx, url)["value"]);
            Assert.AreEqual(60, (int)Cabinets.RequestPut<JObject>(Mx, url, "{\"value\":60}")["value"]);
            Assert.IsTrue(Cabinets.RequestPost<JObject>(Mx, "/api/v1/device/screen/test", "{\"pattern\":3}"));
            Assert.AreEqual(3, (int)Cabinets.RequestGet<JObject>(Mx, "/api/v1/device/screen/test")["pattern"]);
            // After the delete, the path is gone from the controller's paths, and a get of it
            // answers null.
            Cabinets.RequestDelete<JObject>(Mx, url);
            Assert.IsNull(Cabinets.RequestGet<JObject>(Mx, url));
            Assert.IsFalse(((JObject)StandIn.State(Mx)["paths"]).ContainsKey(url));
        }

        [TestMethod]
        public void ReadAndWriteRegisters()
        {
            var data = new byte[] { 0x11, 0x22, 0x33 };
            // Writes three bytes and then reads four at the same address, so the last byte read is
            // one that was never written.
            Assert.IsTrue(Tool.WriteV1(Mx, new SelfTestWriteRequestV1(1, 2, 0x05000010, data, 0, false)));
            Assert.AreEqual("ESIzAA==", Tool.GetV1(Mx, new SelfTestReadRequestV1(1, 2, 0x05000010, 4, 0, 0)), "unwritten bytes read 0");

            // the cx controller's reads add 0x80000000 to the address
            Assert.IsTrue(Tool.WriteCardV1(Cx, new SelfTestWriteRequestCard(0, 1, 0x80000020, data, 0, false)));
            // Both read forms, card and V1, take the plain address 0x20 and return the bytes
            // written at 0x80000020.
            Assert.AreEqual(Convert.ToBase64String(data), Tool.GetCardV1(Cx, new SelfTestReadRequestCard(0, 1, 0x20, 3, 0, 0)));
            Assert.AreEqual(Convert.ToBase64String(data), Tool.GetV1(Cx, new SelfTestReadRequestV1(0, 1, 0x20, 3, 0, 0)));
        }

        [TestMethod]
        public void DumpAndClearPrimaryParameters()
        {
            var folder = Path.Combine(Path.GetTempPath(), "primary-" + Guid.NewGuid().ToString("N"));
            Assert.IsTrue(Tool.WriteV1(Mx, new SelfTestWriteRequestV1(2, 0, 0x02000000, new byte[] { 9, 8 }, 0, false)));
            SelfTestOperate.Instance.ReadPrimaryInfo(Mx, folder, 0, "2", "0");
            // Collected before the asserts so that the finally deletes the files even when an
            // assert fails. The pattern matches the name prefix, so it also catches files that
            // were joined into a single name beside the folder.
            var files = Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(folder) + "*");
            try
            {
                // the code joins names with a Windows separator: under Mono they land beside the folder
                Assert.AreEqual(24, files.Length);
                // The two bytes written at 0x02000000 open 200.bin, and its third byte, which was
                // never written, reads 0.
                var first = File.ReadAllBytes(folder + @"\200.bin");
                Assert.AreEqual(0x800, first.Length);
                CollectionAssert.AreEqual(new byte[] { 9, 8, 0 }, first.Take(3).ToArray());
                Assert.AreEqual(0x10000, new FileInfo(folder + @"\1d00.bin").Length);
                Assert.AreEqual(0x4000, new FileInfo(folder + @"\3707.bin").Length);
            }
            finally
            {
                Array.ForEach(files, File.Delete);
            }

            // Clearing is checked through reads. The last byte of the cleared range reads 0xFF,
            // the byte after it reads 0, and the byte written as 9 at 0x02000000 now reads 0xFF.
            Assert.IsTrue(SelfTestOperate.Instance.ClearPrimaryInfo(Mx, 0, "2", "0"));
            var cleared = Convert.FromBase64String(Tool.GetV1(Mx, new SelfTestReadRequestV1(2, 0, 0x1c0001FF, 2, 0, 0)));
            CollectionAssert.AreEqual(new byte[] { 0xFF, 0 }, cleared, "0x200 bytes of 0xFF from 0x1c000000");
            Assert.AreEqual(0xFF, Convert.FromBase64String(Tool.GetV1(Mx, new SelfTestReadRequestV1(2, 0, 0x02000000, 1, 0, 0)))[0]);
        }
    }
}
