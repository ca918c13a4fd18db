/*
 * Discovers controller hardware for the devices the device manager already knows and pushes the
 * results into the controller-info and equipment managers. StartService runs DoGetInfo on a
 * background thread. That thread queries every known device once, drops the devices that fail,
 * rebuilds the controller list, registers controllers by connection mode and raises a
 * discovery-complete event. It then processes devices queued through AddNewDeviceInfo. The
 * Complate methods fill the same equipment manager from Mars, UServer and XCenter lists, reading
 * card details only for the entry that matches the given port name or IP. The private helpers
 * filter network adapters by description and operational state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Common.Log;
using SI.ControllerMode;
using SI.ControllerMode.Enum;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.Event;
using SI.ControllerMode.NetWork;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.XCenter;
using SI.MarsProxy.Mars;
using SI.MarsProxy.Mode;
using Singleton;

namespace SI.ControllerNetworkLayer
{
    public class XxControllerInfoService : AbstractService<XxControllerInfoService>
    {
        private static string Tag = "XxControllerInfoService";

        private Thread _deviceInfoThread = null;

        /// <summary>
        /// Filled by AddNewDeviceInfo from any thread and drained by DoGetInfo on the worker
        /// thread; a concurrent queue lets both sides run without a lock.
        /// </summary>
        private ConcurrentQueue<XxDeviceInfo> _newDeviceInfos = new ConcurrentQueue<XxDeviceInfo>();

        public void AddNewDeviceInfo(XxDeviceInfo deviceInfo)
        {
            _newDeviceInfos.Enqueue(deviceInfo);
        }

        public void StartService()
        {
            // Calling StopService first means a repeated start aborts the running worker instead
            // of leaving two workers writing to the same managers.
            StopService();
            _deviceInfoThread = new Thread(new ThreadStart(this.DoGetInfo));

            // Background, so a worker still draining the queue does not keep the process alive at
            // exit.
            _deviceInfoThread.IsBackground = true;
            _deviceInfoThread.Start();
        }

        public void StopService()
        {
            // A worker that has already returned is not alive, so its field stays set; the next
            // StartService simply replaces it.
            if (_deviceInfoThread != null && _deviceInfoThread.IsAlive)
            {
                _deviceInfoThread.Abort();
                _deviceInfoThread = null;
            }
        }

        private void DoGetInfo()
        {
            List<XxControllerInfo> controllerInfoList;
            List<XxDeviceInfo> toRemoveDeviceInfoList;
            // Only the selected device is queried with the true flag; see
            // DoOnceGetInfoOneController for how that device is chosen.
            DoOnceGetInfoOneController(out controllerInfoList, out toRemoveDeviceInfoList);
            // Devices whose hardware query failed are removed by IP, so later lookups no longer
            // see them.
            foreach (var deviceInfo in toRemoveDeviceInfoList)
            {
                NormalSingleton<XxDeviceInfoManagerService>.Instance.RemoveDeviceInfo(deviceInfo.Ip);
            }

            // The controller list is cleared before it is refilled, so controllers from a previous
            // run that were not found this time disappear.
            NormalSingleton<XxControllerInfoManagerService>.Instance.Clear();
            foreach (var controllerInfo in controllerInfoList)
            {
                NormalSingleton<XxControllerInfoManagerService>.Instance.AddControllerInfo(controllerInfo);
            }

            // Receiver cards are cleared for the same reason. Controllers whose connection mode is
            // neither XctrlLocation nor XctrlMenuAndLocation stay in the info manager but are not
            // registered with the equipment manager here.
            NormalSingleton<EquipmentManagerService>.Instance.ClearControllerReceiverCard();
            foreach (var controllerInfo in controllerInfoList)
            {
                if (controllerInfo.ConnectionMode == EquipmentConnectionMode.XctrlLocation)
                {
                    NormalSingleton<EquipmentManagerService>.Instance.AddMxController(controllerInfo);
                }
                else if (controllerInfo.ConnectionMode == EquipmentConnectionMode.XctrlMenuAndLocation)
                {
                    NormalSingleton<EquipmentManagerService>.Instance.AddCxController(controllerInfo);
                }
            }

            // 触发快速连接时已发现控制器事件
            CustomEvent controllerDiscoverCompleteEvent = new CustomEvent();
            // Raised once, after both managers hold the initial results, so listeners see the
            // whole first discovery.
            controllerDiscoverCompleteEvent.EventType = CustomEventEnum.QuickConnectControllerDiscovedComplete;
            NormalSingleton<CustomEventCenter>.Instance.TriggerEvent(controllerDiscoverCompleteEvent);

            while (true)
            {
                XxDeviceInfo newDeviceInfo;
                // When TryDequeue fails, newDeviceInfo is left null, so the check below returns as
                // soon as the queue is empty. The worker therefore ends once it has drained the
                // queue, and devices enqueued afterwards wait for the next StartService. The 500
                // ms sleep runs only if an item arrived between the two checks.
                if (!_newDeviceInfos.TryDequeue(out newDeviceInfo))
                {
                    if (newDeviceInfo == null && _newDeviceInfos.Count == 0)
                    {
                        return;
                    }
                    Thread.Sleep(500);
                    continue;
                }

                XxControllerInfo newControllerInfo;
                // A failed query skips the device without removing it from the device manager,
                // unlike the initial pass.
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.GetXxControllerHwInfo(newDeviceInfo, out newControllerInfo, true))
                    continue;

                NormalSingleton<XxControllerInfoManagerService>.Instance.AddControllerInfo(newControllerInfo);

                if (newControllerInfo.ConnectionMode == EquipmentConnectionMode.XctrlLocation)
                {
                    NormalSingleton<EquipmentManagerService>.Instance.AddMxController(newControllerInfo);
                }
                else if (newControllerInfo.ConnectionMode == EquipmentConnectionMode.XctrlMenuAndLocation)
                {
                    NormalSingleton<EquipmentManagerService>.Instance.AddCxController(newControllerInfo);
                }

                // 触发完成添加控制器和接收卡事件
                CustomEvent eventData = new CustomEvent();
                // One EquipmentChanged event is raised per added controller, with a 50 ms pause
                // before the next device is taken.
                eventData.EventType = CustomEventEnum.EquipmentChanged;
                NormalSingleton<CustomEventCenter>.Instance.TriggerEvent(eventData);

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Sends a POWER_ON cabinet-state request to each known device whose controller info is in
        /// XctrlLocation mode; devices without controller info are skipped.
        /// </summary>
        private void UpdateMxControllerCabinetState()
        {
            var deviceInfoList = NormalSingleton<XxDeviceInfoManagerService>.Instance.DeviceInfoList;
            foreach (var deviceInfo in deviceInfoList)
            {
                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controllerInfo == null || controllerInfo.ConnectionMode != EquipmentConnectionMode.XctrlLocation)
                    continue;

                if (!NormalSingleton<XxControllerCabinetController>.Instance.MxPostCabinetStateOp(deviceInfo.Ip, CabinetState.POWER_ON))         // 侦测到有卡，发送开机再次尝试读取
                    continue;
            }
        }

        /// <summary>
        /// Queries every known device with the true flag and splits the devices into found
        /// controllers and devices to remove; both lists are always created, so an empty device
        /// list yields two empty lists.
        /// </summary>
        private void DoOnceGetInfo(
            out List<XxControllerInfo> controllerInfoList, 
            out List<XxDeviceInfo> toRemoveDeviceInfoList)
        {
            toRemoveDeviceInfoList = new List<XxDeviceInfo>();
            controllerInfoList = new List<XxControllerInfo>();

            var deviceInfoList = NormalSingleton<XxDeviceInfoManagerService>.Instance.DeviceInfoList;
            foreach (var deviceInfo in deviceInfoList)
            {
                XxControllerInfo controllerInfo;
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.GetXxControllerHwInfo(deviceInfo, out controllerInfo, true))
                {
                    toRemoveDeviceInfoList.Add(deviceInfo);
                    continue;
                }

                controllerInfoList.Add(controllerInfo);
            }
        }

        private void DoOnceGetInfoOneController(
    out List<XxControllerInfo> controllerInfoList,
    out List<XxDeviceInfo> toRemoveDeviceInfoList)
        {
            controllerInfoList = new List<XxControllerInfo>();
            toRemoveDeviceInfoList = new List<XxDeviceInfo>();
            // An empty device list only logs the firewall hint; the loop below then leaves both
            // output lists empty.
            if (NormalSingleton<XxDeviceInfoManagerService>.Instance.DeviceInfoList.Count == 0)
            {
                LogHelper.WriteLog(new MsgInfo
                {
                    ErrLevel = ErrLevel.Info,
                    Caption = "设备发现",
                    Content = "未发现xserver服务对应设备，请检查是否被防火墙拦截！=>可以尝试允许应用【【程序通过防火墙】】 或者 【【关闭防火墙】】！"
                });
            }
            foreach (var deviceInfo in NormalSingleton<XxDeviceInfoManagerService>.Instance.DeviceInfoList)
            {
                XxControllerInfo controllerInfo = null;

                // If no device is selected yet, the last selection is reused, or else the first
                // device the loop reaches. Example: with devices A and B and both selections
                // empty, ConnectionDevice becomes A's IP, so A is queried with true and B with
                // false. If the last selection names an IP absent from the list, every device is
                // queried with false.
                if (string.IsNullOrEmpty(NormalSingleton<SelectedEquipmentManager>.Instance.ConnectionDevice))
                    NormalSingleton<SelectedEquipmentManager>.Instance.ConnectionDevice = string.IsNullOrEmpty(NormalSingleton<SelectedEquipmentManager>.Instance.LastSelectConnectionDevice) ? deviceInfo.Ip : NormalSingleton<SelectedEquipmentManager>.Instance.LastSelectConnectionDevice;

                if (NormalSingleton<SelectedEquipmentManager>.Instance.ConnectionDevice.Equals(deviceInfo.Ip))
                {
                    if (NormalSingleton<XxControllerInfoManagerService>.Instance.GetXxControllerHwInfo(deviceInfo, out controllerInfo,true))
                    {
                        controllerInfoList.Add(controllerInfo);
                    }
                    else
                    {
                        toRemoveDeviceInfoList.Add(deviceInfo);
                    }
                }
                else
                {
                    // Other devices are queried with the false flag; a failure puts them on the
                    // remove list just as it does for the selected device.
                    if (NormalSingleton<XxControllerInfoManagerService>.Instance.GetXxControllerHwInfo(deviceInfo, out controllerInfo, false))
                    {
                        controllerInfoList.Add(controllerInfo);
                    }
                    else
                    {
                        toRemoveDeviceInfoList.Add(deviceInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list, in input order, without the adapters that the equipment manager
        /// reports as 5GbE adapters.
        /// </summary>
        private List<NormalAdapterInfo> FilterDirectionConnectionAdapters(List<NormalAdapterInfo> adapterInfoList)
        {
            List<NormalAdapterInfo> filterAdapterInfoList = new List<NormalAdapterInfo>();
            foreach (var adapterInfo in adapterInfoList)
            {
                // 过滤掉5GbE网卡
                if (NormalSingleton<EquipmentManagerService>.Instance.GetFiveGbEAdapterInfo(adapterInfo.AdapterName) != null)
                    continue;

                filterAdapterInfoList.Add(adapterInfo);
            }

            return filterAdapterInfoList;
        }

        /// <summary>
        /// Returns true at the first adapter that exists on the system but is not Up; adapters that
        /// are not found are ignored, and an empty list gives false.
        /// </summary>
        private bool IfExistUnAvailableAdapters(List<NormalAdapterInfo> adapterInfoList)
        {
            foreach (var adapterInfo in adapterInfoList)
            {
                NetworkInterface networkInterface = NetWorkOperUtils.GetNetWorkInterface(adapterInfo.AdapterName);
                if (networkInterface == null)
                    continue;  // 无此网卡

	            if (networkInterface.OperationalStatus != OperationalStatus.Up)
					return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only adapters that exist and are Up, which is the opposite test to
        /// IfExistUnAvailableAdapters, and keeps them in input order.
        /// </summary>
        private List<NormalAdapterInfo> FilterUnAvailableAdapters(List<NormalAdapterInfo> adapterInfoList)
        {
            List<NormalAdapterInfo> filterAdapterInfoList = new List<NormalAdapterInfo>();
            foreach (var adapterInfo in adapterInfoList)
            {
                NetworkInterface networkInterface = NetWorkOperUtils.GetNetWorkInterface(adapterInfo.AdapterName);
                if (networkInterface == null)
                    continue;  // 无此网卡

                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;  // 已插线的 正常工作的网卡连接 

                filterAdapterInfoList.Add(adapterInfo);
            }

            return filterAdapterInfoList;
        }

        private List<NormalAdapterInfo> GetAllAdapterInfo()
        {
            List<NormalAdapterInfo> adapterInfoList = new List<NormalAdapterInfo>();
            // Enumerates every OS network interface; only those passing CheckAdapterDescription
            // are kept, each with its name, its description and whether it is Up at this moment.
            NetworkInterface[] adapterList = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapterList)
            {
                if (!CheckAdapterDescription(adapter.Description))
                {
                    continue;
                }
				
                string name = adapter.Name;
                string description = adapter.Description;
                bool isOperate = adapter.OperationalStatus == OperationalStatus.Up;

                NormalAdapterInfo adapterInfo = new NormalAdapterInfo(name, description, isOperate);
                adapterInfoList.Add(adapterInfo);
            }

            return adapterInfoList;
        }

        /// <summary>
        /// Accepts a description unless it is null or contains "Virtual Adapter", "Wireless" or
        /// "Loopback". Contains is case-sensitive, so "Wireless Network" is rejected while
        /// "wireless network" passes.
        /// </summary>
        private static bool CheckAdapterDescription(string description)
        {
            if (description == null)
                return false;
			else if (!((!description.Contains("Virtual Adapter")) && (!description.Contains("Wireless")))  || description.Contains("Loopback"))
		        return false;
			else

                return true;
        }

        // Mars端连接全部控制器完成  根据设备列表更新连接信息  
        public void ComplateConnectAllControllerEventHandler(List<Equipment> equipments, string deviceName)
        {
            //需要遍历卡 先缓存起来 GetMarsControllerHwInfo
            LCTMarsServerProxy.Instance.IsEquipsForeach = true;
            // IsEquipsForeach stays true for the whole loop and is reset afterwards. Only the
            // equipment whose PortName equals deviceName has its cards read; the others are added
            // without cards.
            System.Threading.Thread.Sleep(5);
            foreach (Equipment item in equipments) {
                if (item.PortName.Equals(deviceName))
                {   //获取卡
                    NormalSingleton<EquipmentManagerService>.Instance.AddMarsController(NormalSingleton<XxControllerInfoManagerService>.Instance.GetMarsControllerHwInfo(item));
                }
                else
                {
                    NormalSingleton<EquipmentManagerService>.Instance.AddMarsController(NormalSingleton<XxControllerInfoManagerService>.Instance.GetMarsControllerHwInfoNoCards(item));
                }
            }
            LCTMarsServerProxy.Instance.IsEquipsForeach = false;
        }

        /// <summary>
        /// Unlike the XCenter variant, this method clears nothing first, so its entries are added
        /// on top of whatever the managers already hold.
        /// </summary>
        public void ComplateConnectAllUServerController(List<SI.ControllerMode.XxController.UServer.ControllerUServer> equipments, string ip)
        {
            if (equipments == null) return;
            foreach (var equipmentInfo in equipments)
            {
                // Only the controller at the given IP gets its cards read and is registered both
                // as an Mx controller and in the info manager; every other entry is added as a
                // plain UServer controller.
                if (equipmentInfo.ip.Equals(ip))
                {//获取卡
                    SI.ControllerMode.XxController.XxControllerInfo xxControllerInfo = NormalSingleton<UServerService>.Instance.GetControllerCards(equipmentInfo);
                    NormalSingleton<EquipmentManagerService>.Instance.AddMxController(xxControllerInfo);
                    NormalSingleton<XxControllerInfoManagerService>.Instance.AddControllerInfo(xxControllerInfo);
                }
                else {
                    NormalSingleton<EquipmentManagerService>.Instance.AddUServerController(equipmentInfo);
                }                
            }
        }
        public void ComplateConnectAllXCenterController(List<SI.ControllerMode.XxController.XCenter.ControllerXCenter> equipments, string ip)
        {
            // Receiver cards are cleared before the null check, so a null list still empties them.
            NormalSingleton<EquipmentManagerService>.Instance.ClearControllerReceiverCard();
            if (equipments == null) return;
            foreach (var equipmentInfo in equipments)
            {
                XxControllerInfo newControllerInfo;
                // The last argument is true only for the controller whose Ip matches; controllers
                // whose query fails are skipped.
                if (!NormalSingleton<XCenterService>.Instance.GetXxControllerHwInfo(equipmentInfo, out newControllerInfo, equipmentInfo.Ip.Equals(ip)))
                    continue;                
                NormalSingleton<EquipmentManagerService>.Instance.AddMxController(newControllerInfo);                
                NormalSingleton<XxControllerInfoManagerService>.Instance.AddControllerInfo(newControllerInfo);
            }
        }
    }
}
