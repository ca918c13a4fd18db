/*
 * Keeps an in-memory table of discovered devices keyed by IP address, and fills in each new entry
 * with hardware details before storing it. AddDeviceInfo queries the hardware controller
 * singleton, sets the connection mode and model ID from the reply, stores the device, and then
 * notifies the controller info service. AddDeviceInfos does this for each element of an array.
 * Lookup, removal and the snapshot list all read the same concurrent dictionary.
 */
using Singleton;
using SI.ControllerMode;
using SI.ControllerMode.XxController;
using Nova.SampleFrameWork.Log;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace SI.ControllerNetworkLayer
{
   /// <summary>
   /// 管理服务
   /// </summary>
   public class XxDeviceInfoManagerService : AbstractService<XxDeviceInfoManagerService>
   {
       /// <summary>
       /// 获取所有设备信息数组
       /// </summary>
       public List<XxDeviceInfo> DeviceInfoList
       {
           // Copies the current values into a new list, so callers can change the list without
           // touching the table; the order is whatever the dictionary gives.
           get
           {
               List<XxDeviceInfo> lst = new List<XxDeviceInfo>();
               foreach (var info in _deviceInfoTable.Values)
               {
                   lst.Add(info);
               }
               return lst;
           }
       }

       /// <summary>
       /// 移除设备
       /// </summary>
       /// <param name="ip"></param>
       public void RemoveDeviceInfo(string ip)
       {
           XxDeviceInfo deviceInfo = null;
           // TryRemove does nothing when the IP is not present.
           _deviceInfoTable.TryRemove(ip, out deviceInfo);
       }

       /// <summary>
       /// 添加一个设备
       /// </summary>
       /// <param name="deviceInfo"></param>
       public void AddDeviceInfo(XxDeviceInfo deviceInfo)
       {
           //先判断是否已经添加列表
           if (_deviceInfoTable.ContainsKey(deviceInfo.Ip))
           {
               // A device whose IP is already stored is skipped without a hardware query, so its
               // stored mode and model ID stay as they were.
               return;
           }
           //获取硬件info
           ControllerDetailInfo info = NormalSingleton<XxControllerHwController>.Instance.GetHw(deviceInfo);
           // When the hardware query fails, the device is not stored, so a later add can try it
           // again.
           if (info == null)
           {
               DefaultLogger.Instance.Log(Tag,"GetHw failed");
               return;
           }
           // Only a type equal to g3.5 after lower-casing gets location-only mode; every other
           // type gets menu-and-location mode.
           if (info.Type.ToLower().Equals("g3.5")) //mx类型
           {
               deviceInfo.ConnectionMode = EquipmentConnectionMode.XctrlLocation;
               DefaultLogger.Instance.Log(Tag, string.Format("设备属于mx类型，T={0}，ypemodelId{1}",info.Type,info.ModelID));
           }
           else
           {
               deviceInfo.ConnectionMode = EquipmentConnectionMode.XctrlMenuAndLocation;
               DefaultLogger.Instance.Log(Tag, string.Format("设备属于cx类型，T={0}，ypemodelId{1}", info.Type, info.ModelID));
           }
           deviceInfo.ModelId = info.ModelID;
           // The entry is stored before the info service is notified, so the table already holds
           // it during that call.
           _deviceInfoTable[deviceInfo.Ip] = deviceInfo;
           DefaultLogger.Instance.Log(Tag,"发现新设备"+deviceInfo.ToString());
           NormalSingleton<XxControllerInfoService>.Instance.AddNewDeviceInfo(deviceInfo); 
           
       }

       /// <summary>
       /// 获取设备信息
       /// </summary>
       /// <param name="ip"></param>
       /// <returns></returns>
       public XxDeviceInfo GetDeviceInfo(string ip)
       {
           XxDeviceInfo deviceInfo;
           // Returns null when the IP is not in the table.
           _deviceInfoTable.TryGetValue(ip, out deviceInfo);
           return deviceInfo;
       }

       /// <summary>
       /// 添加设备，可添加多个
       /// </summary>
       /// <param name="deviceInfoArr"></param>
       public void AddDeviceInfos(XxDeviceInfo[] deviceInfoArr)
       {
           // Null or empty input does nothing; otherwise elements are added in array order.
           if (null == deviceInfoArr || deviceInfoArr.Length == 0)
           {
               return;
           }
           foreach (var info in deviceInfoArr)
           {
               AddDeviceInfo(info);
           }
       }

       /// <summary>
       /// 存储所有设备其中key为ip
       /// </summary>
       private ConcurrentDictionary<string, XxDeviceInfo> _deviceInfoTable = new ConcurrentDictionary<string, XxDeviceInfo>();

       private static string Tag = "XxDeviceInfoManagerService";
       
   }
}
