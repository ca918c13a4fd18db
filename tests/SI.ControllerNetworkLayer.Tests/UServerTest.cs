/*
 * Checks that UServerAPI.Instance.GetControllerList returns a non-null result; an empty list
 * passes, and only null fails.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode.XxController.UServer;

namespace SI.ControllerNetworkLayer.UServer
{
    /// <summary>
    /// UServerTest 的摘要说明
    /// </summary>
    [TestClass]
    public class UServerTest
    {
        [TestMethod]
        public void GetControllerListTest()
        {
            var result = UServerAPI.Instance.GetControllerList();
            Assert.IsNotNull(result);
        }
    }
}
