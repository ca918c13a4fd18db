/*
 * Fetches the device list from UServerAPI, keeps it in ControllerUServers, and forwards command
 * and setting requests to UServerAPI. Each request finds its target device by matching an IP
 * against that cached list, so GetControllerList must run before any other request.
 * GetControllerCards builds an XxControllerInfo from the device detail and its cards. The setting
 * methods target the first selected equipment. MxPutBinAsyncUServer runs its call on a dedicated
 * background thread through Run and blocks until it finishes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Nova.SampleFrameWork.Log;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.UServer;
using SI.ControllerNetworkLayer.UServer;
using Singleton;

#endregion

namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// Uservice 服务
    /// </summary>
    public class UServerService :AbstractService<UServerService>
    {
        /// <summary>
        /// 连接的U服务服务设备
        /// </summary>
        public List<ControllerUServer> ControllerUServers { get; set; }

        /// <summary>
        /// 获取U服务设备
        /// </summary>
        /// <returns></returns>
        public List<ControllerUServer> GetControllerList()
        {
            // Replaces the cached list on every call, so later IP lookups only see devices from
            // the latest fetch.
            ControllerUServers = UServerAPI.Instance.GetControllerList();                    
            return ControllerUServers;
        }

        /// <summary>
        /// 获取设备卡列表
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public XxControllerInfo GetControllerCards(ControllerUServer device)
        {
            XxControllerInfo controller = new XxControllerInfo();
            ControllerDetailInfo info = UServerAPI.Instance.GetDetail(device);                
            // When the detail request yields null, the method returns null and never fetches
            // cards; the empty controller built above is discarded.
            if (info == null) return null;
            // The device's own ip and modelName overwrite whatever the detail response held in
            // these fields.
            info.IpAddress = device.ip;
            info.Name = device.modelName;
            controller.ControllerInfo = info;
            controller.ConnectionMode = EquipmentConnectionMode.XX1000DesktopUServer;
            controller.LockState = new LockState();
            controller.IsUserver = true;
            controller.IpAddressData = new IpAddressData { Address = device.ip };
            // The controller object is handed to GetCards, and its return value, if any, is
            // ignored; the same controller is returned afterwards.
            UServerAPI.Instance.GetCards(device, controller);
            return controller;
        }

        #region CmdRequest 命令类请求接口集合

        /// <summary>
        /// 30002上BIN
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <param name="bin"></param>
        /// <param name="isRefreshCard">是否刷新接收卡，升级bin文件需要刷新接收卡</param>
        /// <returns></returns>
        public bool MxPutBinAsyncUServer(string ip, List<ulong> idList, string bin, bool isRefreshCard = true)
        {
            var res = false;
            // Task.WaitAll blocks the caller until the background thread ends; an exception thrown
            // inside the action comes back wrapped in an AggregateException. The result is read
            // only after the wait, once the lambda has set it.
            Task.WaitAll(Run(() =>
            {
                // FirstOrDefault gives null when no cached device has this exact ip (ordinal
                // string comparison), and it throws ArgumentNullException if ControllerUServers
                // was never filled.
                res=UServerAPI.Instance.MxPutBinAsyncUServer(ControllerUServers.FirstOrDefault(r=>r.ip.Equals(ip)),idList,bin, isRefreshCard);
            })); 
            return res;
        }


        /// <summary>
        /// 数据采集 
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="requestV1">参数体V1</param>
        /// <returns></returns>
        public string GetData(string ip, SelfTestReadUServer requestV1, int? clientTimeout = null)
        {
            // A null timeout becomes 150000; a caller passing 5000 gets 5000.
            return UServerAPI.Instance.GetDataUserver(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)), requestV1, clientTimeout ?? 150000);
        }

        /// <summary>
        /// 数据写入 
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="requestV1"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public bool WriteData(string ip, SelfTestWriteUServer requestV1, int? clientTimeout = null)
        {
            // Writes default to a 30000 timeout, shorter than the 150000 used for reads.
            return UServerAPI.Instance.WriteDataUserver(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)), requestV1, clientTimeout ?? 30000);
        }

        /// <summary>
        /// 灌序列号 先判断配置是否存在
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool PutSolid(string ip, List<ulong> idList)
        {
            return UServerAPI.Instance.MxPutSolidUServer(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)), idList);
        }

        /// <summary>
        /// 重启
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool PutReboot(string ip, List<ulong> idList)
        {
            return UServerAPI.Instance.MxPutRestartUServer(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)), idList);
        }

        /// <summary>
        /// 接收卡升级
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <param name="moduleID"></param>
        /// <param name="fileBytes"></param>
        /// <returns></returns>
        public bool PutReceiverCardUpdate(string ip, List<ulong> idList, ushort moduleID, byte[] fileBytes)
        {
            return UServerAPI.Instance.PutReceiverCardUpdateUserver(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)), idList, moduleID, fileBytes);
        }
        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool MxPostCabinetStateOp(string ip)
        {
            return UServerAPI.Instance.MxPUTRefreshUserver(ControllerUServers.FirstOrDefault(r => r.ip.Equals(ip)));
        }
        #endregion
        #region  SettingCmd 设置类请求接口集合

        /// <summary>
        /// 设置帧率
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetFrame(float value)
        {
            // With nothing selected, the method returns false and makes no API call.
            if (SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
            {
              return  false;
            }
            // Only the first selected equipment's IpAddress is used, even when several are
            // selected.
            return UServerAPI.Instance.MxPUTSetFrame(ControllerUServers.FirstOrDefault(r => r.ip.Equals(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress)), value);
        }
        /// <summary>
        /// 动态提亮
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool DynamicBoosterUserver(bool enable, int val)
        {
            if (SelectedEquipmentManager.Instance.SelectedEquipmentList.Count == 0)
            {
                return false;
            }
            return UServerAPI.Instance.DynamicBoosterUserver(ControllerUServers.FirstOrDefault(r => r.ip.Equals(SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress)), enable, val);
        }

        #endregion

        /// <summary>
        /// Starts a new thread for each call rather than using the thread pool, and bridges it to a
        /// Task through a TaskCompletionSource. The task completes with null on success or faults
        /// with the thrown exception.
        /// </summary>
        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            })
            { IsBackground = true };
            thread.Start();
            return tcs.Task;
        }
    }
}
