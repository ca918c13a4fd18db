/*
 * Listens for UDP device announcements and hands the devices they list to the device manager,
 * alongside the controller-info worker. StartScan stops everything, then starts DoScan_new on a
 * background thread and starts XxControllerInfoService. StopScan aborts the threads, closes the
 * UDP clients and stops that service. DoScan_new binds to ScanPort_new, decodes each datagram as
 * JSON with a "data" array of devices, stamps every device with the sender's IP and adds them
 * under a lock. IsServiceStarted reports whether the listener is bound and still running.
 */
using Nova.SampleFrameWork.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Singleton;
using SI.ControllerMode.XxController;
using SI.ControllerMode;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Frame.Utilities.Helper;
using SI.ControllerMode.NetWork;
using System.Net.NetworkInformation;
using Common.Log;

namespace SI.ControllerNetworkLayer
{
    public class XxControllerScanService : AbstractService<XxControllerScanService>
    {
        private static string Tag = "XxControllerScanService";

        private Thread _deviceScanThread = null;
		
		private Thread _deviceScanThread_new = null;
        
        private UdpClient _udpServer = null;

        private UdpClient _udpServer_new = null;

        /// <summary>
        /// UDP port the listener binds on every local IPv4 address.
        /// </summary>
        private const int ScanPort_new = 54623;

        public bool IsServiceStarted { get; private set; } = false;  // 开启自动搜寻服务是否成功

        public void StartScan()
        {
            StopScan();
            _deviceScanThread_new = new Thread(new ParameterizedThreadStart(this.DoScan_new));
            _deviceScanThread_new.IsBackground = true;
            _deviceScanThread_new.Start();

            // The info worker starts right away and reads the device list as it is at that moment,
            // so devices announced after that are not part of its initial pass.
            NormalSingleton<XxControllerInfoService>.Instance.StartService();
        }

        public void StopScan()
        {
            if (_deviceScanThread != null && _deviceScanThread.IsAlive)
            {
                _deviceScanThread.Abort();
                _deviceScanThread = null;
            }

            if (_udpServer != null)
            {
                _udpServer.Close();
                _udpServer = null;
            }


            if (_deviceScanThread_new != null && _deviceScanThread_new.IsAlive)
            {
                _deviceScanThread_new.Abort();
                _deviceScanThread_new = null;
            }

            if (_udpServer_new != null)
            {
                // Closing the client makes a blocked Receive throw, which sends DoScan_new down
                // its exit path.
                _udpServer_new.Close();
                _udpServer_new = null;
            }

            NormalSingleton<XxControllerInfoService>.Instance.StopService();

            IsServiceStarted = false;
        }

        /// <summary>
        /// Static, so AddDeviceInfos calls from the listener threads of any instance are
        /// serialized.
        /// </summary>
        private static object lockobj = new object();

        private void DoScan_new(object obj)
        {
            try
            {
                var ipep = new IPEndPoint(IPAddress.Parse("0.0.0.0"), ScanPort_new);
                _udpServer_new = new UdpClient();
                var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _udpServer_new.Client = socket;
                // 重用地址
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                // ReuseAddress lets this socket share the port with another socket. A bind failure
                // is logged, leaves IsServiceStarted false and ends the thread.
                socket.Bind(ipep);

                IsServiceStarted = true;
            }
            catch (Exception e)
            {
                DefaultLogger.Instance.Log(Tag, string.Format("bind to port {0} fail [{1}<<]", ScanPort_new, e.ToString()));
                IsServiceStarted = false;
                return;
            }

            while (true)
            {
                try
                {
                    // Receive replaces this endpoint with the sender's address, which then becomes
                    // the Ip of every device listed in the datagram.
                    IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 1);
                    byte[] recMsg = _udpServer_new.Receive(ref ipep);

                    if (recMsg == null || recMsg.Length == 0)
                        continue;
                    string json = Encoding.UTF8.GetString(recMsg);
                    Dictionary<string, object> obRec = JsonUtils.ToObject<Dictionary<string, object>>(json);

                    // A datagram without a "data" key, or with a null array, throws here; the
                    // first catch logs it and drops it, and the loop keeps receiving.
                    XxDeviceInfo[] devices = JsonUtils.ToObject<XxDeviceInfo[]>(obRec["data"].ToString());
                    foreach (var device in devices)
                    {
                        device.Ip = ipep.Address.ToString();
                    }

                    lock (lockobj)
                    {
                        NormalSingleton<XxDeviceInfoManagerService>.Instance.AddDeviceInfos(devices);
                    }
                }
                catch (Exception ex) when (_udpServer_new != null && !(ex is SocketException || ex is ObjectDisposedException || ex is ThreadAbortException))
                {
                    // 无效数据报：丢弃，继续接收；停止扫描后的异常仍退出线程
                    DefaultLogger.Instance.Log(Tag, "无效数据 Exception=" + ex.ToString());
                }
                catch (Exception ex)
                {
                    // SocketException, ObjectDisposedException and ThreadAbortException end the
                    // thread and reset IsServiceStarted, and so does any exception raised after
                    // _udpServer_new was cleared.
                    DefaultLogger.Instance.Log(Tag, "线程退出 Exception=" + ex.ToString());
                    IsServiceStarted = false;
                    return;
                }
                finally
                {
                    // Runs after every datagram, good or bad, so the loop handles at most about
                    // ten datagrams per second.
                    Thread.Sleep(100);
                }
            }
        }
    }
}
