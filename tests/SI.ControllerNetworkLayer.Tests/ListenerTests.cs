/*
 * Checks how XxControllerListener handles the X-Center WebSocket. Lines written to the StandIn
 * process become server messages, and its counts of opened and closed sockets show whether the
 * listener connects or reconnects. Each test registers handlers on Messenger.Default for
 * link-state lists and frame rates, and the listener's events arrive through those handlers.
 * Cleanup force-disconnects the listener so that no connection outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common.Params;
using Common.Public.Enums;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SI.ControllerMode.Equipment;

namespace SI.ControllerNetworkLayer.Tests
{
    /// <summary>
    /// J13: X-Center's events over its WebSocket.
    /// </summary>
    [TestClass]
    public class ListenerTests
    {
        private const string LinkState = "Notify.Device.LinkState";
        /// <summary>
        /// The lists are filled by the Messenger handlers, which run on whichever thread calls
        /// Send, so every access locks the list.
        /// </summary>
        private readonly List<List<Dictionary<string, string>>> _linkMessages = new List<List<Dictionary<string, string>>>();
        private readonly List<double> _frameRates = new List<double>();
        private XxControllerListener _listener;

        [TestInitialize]
        public void Init()
        {
            // Selects output 1 on 127.0.0.1. The link-state filter in the listener compares
            // incoming events with this selection.
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<SelectedEquipment> { new SelectedEquipment { IpAddress = "127.0.0.1", OutputId = 1 } };
            Messenger.Default.Register<List<Dictionary<string, string>>>(this, LinkState, m => { lock (_linkMessages) _linkMessages.Add(m); });
            Messenger.Default.Register<double>(this, MessengerToken.CurrentFrameRate, f => { lock (_frameRates) _frameRates.Add(f); });
            _listener = new XxControllerListener();
        }

        [TestCleanup]
        public void Cleanup()
        {
            _listener.ForceDisconnect();
        }

        private int LinkMessages { get { lock (_linkMessages) return _linkMessages.Count; } }

        private void Connect()
        {
            // The open count is taken first, so the wait needs a new socket and is not satisfied
            // by one opened before this call.
            var opened = StandIn.SocketsOpened;
            _listener.StartListenerAsync().Wait();
            Assert.IsTrue(StandIn.WaitFor(() => StandIn.SocketsOpened > opened && XxControllerListener.ConnectionState == XxControllerConnectionState.Connected));
        }

        /// <summary>
        /// Builds an outputPortLinkChange event in which the given port is down and port 9 is up.
        /// </summary>
        private static string PortLink(string deviceKey, int port) =>
            "{\"deviceKey\":\"" + deviceKey + "\",\"data\":{\"eventType\":\"outputPortLinkChange\",\"eventData\":{\"portLinkState\":[{\"port\":\"" + port + "\",\"linkState\":false},{\"port\":\"9\",\"linkState\":true}]}}}";

        [TestMethod]
        public void FrameRateAndPortLinkEvents()
        {
            Connect();
            StandIn.Send("{\"deviceKey\":\"127.0.0.1:19000\",\"data\":{\"eventType\":\"currentFrameRateChange\",\"eventData\":{\"currentFrameRateList\":[{\"currentFrameRate\":59.94}]}}}");
            // A frame rate of 59.94 reaches the Messenger handler and is also stored in
            // ConstValue.CurrentFrame.
            Assert.IsTrue(StandIn.WaitFor(() => { lock (_frameRates) return _frameRates.Contains(59.94); }));
            Assert.AreEqual(59.94, ConstValue.Instance.CurrentFrame);

            // Of these three events, only the last one matches both the selected device key and
            // output 1. The first has the wrong port, and the second comes from another device.
            StandIn.Send(PortLink("127.0.0.1:19000", 3));
            StandIn.Send(PortLink("127.0.0.2:8001", 1));
            StandIn.Send(PortLink("127.0.0.1:19000", 1));
            Assert.IsTrue(StandIn.WaitFor(() => LinkMessages > 0));
            // Exactly one message arrives, and its first entry is port 1.
            Assert.AreEqual(1, LinkMessages, "other outputs and other devices are filtered out");
            Assert.AreEqual("1", _linkMessages[0][0]["port"]);
        }

        [TestMethod]
        public void OfflineMessageAndReconnectWhenClosed()
        {
            Connect();
            var opened = StandIn.SocketsOpened;
            // This line makes X-Center close the socket. The listener then publishes a link-state
            // message for the sender card and opens a new socket.
            StandIn.Send("close");
            Assert.IsTrue(StandIn.WaitFor(() => LinkMessages > 0));
            Assert.AreEqual("COEX_SenderCard", _linkMessages[0][0]["deviceType"]);
            Assert.IsTrue(StandIn.WaitFor(() => StandIn.SocketsOpened > opened), "reconnects");
        }

        [TestMethod]
        public void ForceDisconnectDoesNotReconnect()
        {
            Connect();
            var opened = StandIn.SocketsOpened;
            _listener.ForceDisconnect();
            // Waits until every socket opened so far has also been seen closed.
            Assert.IsTrue(StandIn.WaitFor(() => StandIn.SocketsClosed >= opened));
            System.Threading.Thread.Sleep(6000); // past the 5 s after which a lost connection is reopened
            // No socket was opened and no link message arrived after the forced disconnect.
            Assert.AreEqual(opened, StandIn.SocketsOpened);
            Assert.AreEqual(0, LinkMessages);
        }

        [TestMethod]
        public void TimedOutConnectionIsTriedAgain()
        {
            // a host that takes the connection and never answers the handshake
            var silent = new TcpListener(IPAddress.Parse("127.0.0.7"), 19000);
            silent.Start();
            var attempts = new List<TcpClient>();
            try
            {
                SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<SelectedEquipment> { new SelectedEquipment { IpAddress = "127.0.0.7" } };
                _listener.StartListener();
                for (int i = 0; i < 2; i++)
                {
                    var attempt = silent.AcceptTcpClientAsync();
                    // Each attempt must arrive within 30 s. Two accepted connections show that a
                    // timed-out attempt is followed by another.
                    Assert.IsTrue(attempt.Wait(TimeSpan.FromSeconds(30)), "no attempt " + (i + 1));   // 15 s to time out, 5 s to try again
                    attempts.Add(attempt.Result);
                }
            }
            finally
            {
                _listener.ForceDisconnect();
                // The accepted clients are closed only after the listener is disconnected, so that
                // no attempt is left pending.
                attempts.ForEach(a => a.Close());
                silent.Stop();
            }
        }

        [TestMethod]
        public void EmptySelectionDoesNotConnect()
        {
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<SelectedEquipment>();
            var opened = StandIn.SocketsOpened;
            // With nothing selected, the start opens no socket, and the state stays Disconnected.
            _listener.StartListenerAsync().Wait();
            Assert.AreEqual(opened, StandIn.SocketsOpened);
            Assert.AreEqual(XxControllerConnectionState.Disconnected, XxControllerListener.ConnectionState);
        }
    }
}
