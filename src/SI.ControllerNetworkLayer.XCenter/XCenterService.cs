/*
 * Wraps the XCenterAPI singleton for controllers reached through XCenter, keeping a shared
 * ControllerXCenters cache that GetControllerList fills. Each method that takes an IP picks the
 * first cached entry whose Ip equals it and forwards that entry to XCenterAPI. When the cache is
 * null or empty, these methods return false, null, an empty string or a new LockState instead of
 * calling out. If no entry matches, null is forwarded. GetXxControllerHwInfo puts together detail,
 * card, version, IP, lock and cabinet data in one pass, so GetControllerList must run before it
 * for the M3 steps that go through the cache.
 */
using System.Collections.Generic;
using System.Linq;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.Enum;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.XCenter;
using SI.MarsProxy.Mode;
using Singleton;
using Common.Log;
using System;

namespace SI.ControllerNetworkLayer.XCenter
{
    public class XCenterService : AbstractService<XCenterService>
    {
        /// <summary>
        /// Shared lookup table for every IP-based method below; only GetControllerList or a caller
        /// using the public setter changes it.
        /// </summary>
        public List<ControllerXCenter> ControllerXCenters { get; set; }

        /// <summary>
        /// 获取接入XCenter 控制器列表
        /// </summary>
        /// <returns></returns>
        public List<ControllerXCenter> GetControllerList()
        {
            // Replaces the cache wholesale, so controllers missing from the latest list can no
            // longer be resolved by IP.
            ControllerXCenters = XCenterAPI.Instance.GetControllerList();

            return ControllerXCenters;
        }
        /// <summary>
        /// 获取接入XCenter控制器
        /// </summary>
        /// <returns></returns>
        public List<ControllerXCenter> GetControllers()
        {
            // Same fetch as GetControllerList but leaves the cache untouched.
            return XCenterAPI.Instance.GetControllerList();
        }
        /// <summary>
        /// 获取XCenter控制器及硬件相关的设备详细信息
        /// </summary>
        /// <param name="deviceInfo">设备连接信息(控制器)</param>
        /// <param name="controllerInfo">控制器信息</param>
        /// <param name="flag"> 主要用来区分外面导入设备时，点击测试按钮或者确定按钮。 true是确定，只获取设备硬件信息，不获取机箱信息;false是测试 </param>
        /// <returns></returns>
        public bool GetXxControllerHwInfo(ControllerXCenter deviceInfo, out XxControllerInfo controllerInfo, bool flag = true)
        {
            // The out value is built before any early return, so on a false result the caller
            // still gets connection mode, IsXCenter and an IP-only ControllerInfo.
            controllerInfo = new XxControllerInfo();

            var isM3 = XCenterAPI.Instance.IsM3(deviceInfo);
            controllerInfo.ConnectionMode = isM3 ? EquipmentConnectionMode.M3Controller : EquipmentConnectionMode.MCTRL600OrMCTRL660;
            controllerInfo.IsXCenter = true;
            controllerInfo.ControllerInfo = new ControllerDetailInfo();
            controllerInfo.ControllerInfo.IpAddress = deviceInfo.Ip;
            controllerInfo.ControllerInfo.CustomName = deviceInfo.Ip;
            var controllerDetailInfo = XCenterAPI.Instance.GetDetail(deviceInfo);
            // Without detail the call fails, leaving the placeholder ControllerInfo whose name and
            // address are both the IP.
            if (controllerDetailInfo == null) return false;

            controllerDetailInfo.IpAddress = deviceInfo.Ip;
            // Falls back to the IP so the controller always has a displayable name.
            if (string.IsNullOrEmpty(controllerDetailInfo.CustomName)) controllerDetailInfo.CustomName = controllerDetailInfo.IpAddress;

            controllerInfo.ControllerInfo = controllerDetailInfo;
            controllerInfo.ModelId = controllerDetailInfo.ModelID;

            #region 获取硬件版本号
            // Card data is read only when GetHwVersion succeeds; otherwise CardsInfo is cleared so
            // stale cards from the detail object do not remain.
            if (XCenterAPI.Instance.GetHwVersion(deviceInfo))
            {
                var hwCards = XCenterAPI.Instance.GetHwCards(deviceInfo);
                controllerInfo.ControllerInfo.CardsInfo = hwCards;
            }
            else
            {
                controllerInfo.ControllerInfo.CardsInfo = null;
            }

            #region M3
            if (isM3)
            {
                var m3V1SendcardRequest = new SelfTestReadRequestCard(0, 0, 0X04010024, 4, 0, 0);
                // Goes through the cache, so on an empty cache or no match this yields an empty
                // string or whatever XCenterAPI returns for null, and the version stays unset.
                var m3V1SendcardHardwarInfo = SendcardReadData(deviceInfo.Ip, m3V1SendcardRequest);
                byte[] bytesBuffer = null;
                if (!string.IsNullOrEmpty(m3V1SendcardHardwarInfo))
                {
                    // The reply is Base64 text; it is decoded only when non-empty.
                    bytesBuffer = Convert.FromBase64String(m3V1SendcardHardwarInfo);
                }
                if (bytesBuffer != null && bytesBuffer.Length == 4)
                {
                    // A ModelID with no matching NSCardType member prints as its number, since
                    // Enum.ToString falls back to the value.
                    var cardName = ((NSCardType)controllerDetailInfo.ModelID).ToString();
                    controllerInfo.ControllerInfo.HwVersion = string.Format("{0} V{1}.{2}.{3}.{4}", cardName, bytesBuffer[0], bytesBuffer[1], bytesBuffer[2], bytesBuffer[3]);
                }
            }
            #endregion
            #endregion

            #region 检测控制器信息
            var ipAddress = XCenterAPI.Instance.GetHwIpAddress(deviceInfo);
            // Non-M3 controllers need IP data to continue, while M3 ones fall through with a
            // substitute holding only the address.
            if (ipAddress == null && !isM3) return false; 

            controllerInfo.IpAddressData = ipAddress ?? new IpAddressData() { Address = deviceInfo.Ip };

            // The lock is requested before the flag check, so both the test and confirm paths
            // record a LockState.
            var lockState = SetHwLock(deviceInfo, HwlockMode.Lock);
            controllerInfo.LockState = lockState;

            // With flag false the call ends here as success and no cabinet data is fetched, so all
            // four cabinet lists stay unset.
            if (!flag)
            {
                return true;
            }

            #region 获取所有机箱的基础信息
            if (isM3)
            {
                // For M3 the cabinet state op 1 is sent before reading base info; its result is
                // not checked.
                MxPostCabinetStateOp(deviceInfo.Ip, 1);
            }

            #region 获取机箱基础信息及对应的UserVer
            var jsonCabinetBasicProps = GetCabinetBaseinfo(deviceInfo);
            // Missing base info fails the whole call, unlike cabinet info below, which is replaced
            // with an empty list.
            if (jsonCabinetBasicProps == null) return false;

            var userVersionList = new List<string>();//书面顺序对应的用户版本号

            foreach (var basicProp in jsonCabinetBasicProps)
            {
                userVersionList.Add(basicProp.UserVer);
            }

            //排序
            jsonCabinetBasicProps.Sort((basicProp1, basicProp2) => basicProp1.Id.CompareTo(basicProp2.Id));
            #endregion
            #region 如果授权控制超出的数量，显示最大允许的数量
            // Authorizing() returning -1 means no cap; otherwise only the first N entries by
            // ascending Id are shown. With 10 cabinets and a cap of 6, the show list holds the six
            // lowest Ids and the full list keeps all 10.
            var jsonCabinetBasicPropsShow = new List<JsonCabinetBasicProp>();

            //无限制
            if (Singleton.NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing() == -1)
            {
                // In the uncapped case the show list is the same instance as the full list, so
                // changes to one appear in the other.
                jsonCabinetBasicPropsShow = jsonCabinetBasicProps;
            }
            else
            {
                var jsonCabinetNum = jsonCabinetBasicProps.Count;
                if (jsonCabinetNum > Singleton.NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing())
                {
                    jsonCabinetNum = Singleton.NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing();
                }
                // A cap of 0 or any negative value other than -1 makes the count non-positive, so
                // nothing is shown.
                for (var i = 0; i < jsonCabinetNum; i++)
                {
                    jsonCabinetBasicPropsShow.Add(jsonCabinetBasicProps[i]);
                }
            }
            #endregion
            #endregion

            #region 获取机箱信息
            var jsonCabinetInfoList = GetCabinet(deviceInfo);

            // A null reply is treated as no cabinets so the call can still succeed.
            if (jsonCabinetInfoList == null)
            {
                jsonCabinetInfoList = new List<JsonCabinetInfo>();
            }

            //排序
            jsonCabinetInfoList.Sort((cabinetInfo1, cabinetInfo2) => cabinetInfo1.ID.CompareTo(cabinetInfo2.ID));

            #region 如果授权控制超出的数量，显示最大允许的数量
            // Capped separately with the same rule, so base info and cabinet info can differ in
            // length only when their full lists do.
            var jsonCabinetInfoListShow = new List<JsonCabinetInfo>();

            //无限制
            if (NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing() == -1)
            {
                jsonCabinetInfoListShow = jsonCabinetInfoList;
            }
            else
            {
                var jsonCabinetBasicNum = jsonCabinetInfoList.Count;
                if (jsonCabinetBasicNum > NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing())
                {
                    jsonCabinetBasicNum = NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing();
                }

                for (var i = 0; i < jsonCabinetBasicNum; i++)
                {
                    jsonCabinetInfoListShow.Add(jsonCabinetInfoList[i]);
                }
            }
            #endregion
            #endregion

            // Show lists are capped and All lists are complete; all are sorted by Id.
            controllerInfo.CabinetBaseinfoList = jsonCabinetBasicPropsShow;
            controllerInfo.CabinetBaseinfoListAll = jsonCabinetBasicProps;
            controllerInfo.CabinetInfoList = jsonCabinetInfoListShow;
            controllerInfo.CabinetInfoListAll = jsonCabinetInfoList;

            #endregion

            return true;
        }
        /// <summary>
        /// 获取机箱资源
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<JsonCabinetInfo> GetCabinet(ControllerXCenter info)
        {
            return XCenterAPI.Instance.GetCabinet(info);
        }
        /// <summary>
        /// 获取XServer校正参数(屏体单元参数)
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public List<XServerDisplayParams> GetXServerDisplayParams(string ip)
        {
            // Returns null rather than an empty list when nothing is cached.
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return null;
            }
            var result = XCenterAPI.Instance.GetXServerDisplayParams(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)));
            return result;
        }
        /// <summary>
        /// 获取机箱Bin文件
        /// </summary>
        /// <param name="info">Xcenter控制器信息</param>
        /// <param name="idList">机箱ID列表</param>
        /// <returns></returns>
        public List<IrregularCabinetReadInfo> GetCabinetBinRcfgx2(ControllerXCenter info, List<ulong> idList)
        {
            return XCenterAPI.Instance.GetCabinetBinRcfgx2(info, idList);
        }
        /// <summary>
        /// 获取TNet(RunlineTable)
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public byte[] GetRunlineTable(string json)
        {
            return XCenterAPI.Instance.GetRunlineTable(json);
        }
        /// <summary>
        /// 解析二进制bin到图(Tnet)
        /// </summary>
        /// <param name="bin"></param>
        /// <param name="runlinBin"></param>
        /// <returns></returns>
        public string ParseRunlineTable(byte[] bin, byte[] runlinBin)
        {
            return XCenterAPI.Instance.ParseRunlineTable(bin, runlinBin);
        }
        /// <summary>
        /// 获取机箱基础信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<JsonCabinetBasicProp> GetCabinetBaseinfo(ControllerXCenter info)
        {
            return XCenterAPI.Instance.GetCabinetBaseinfo(info);
        }
        /// <summary>
        /// 机箱操作
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="op">
        /// Enter = 1;
        /// Query = 2;
        /// Exit = 3;
        /// </param>
        /// <returns></returns>
        public bool MxPostCabinetStateOp(string ip, int op)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            // Op codes beyond the documented three are passed through unchecked.
            var result = XCenterAPI.Instance.MxPostCabinetStateOp(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), op);
            return result;
        }
        /// <summary>
        /// 机箱定位
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="cabinetId"></param>
        /// <param name="isInitial"></param>
        /// <returns></returns>
        public bool MxPostCabinetLocation(string ip,ulong cabinetId, bool isInitial)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.MxPostCabinetLocation(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), cabinetId, isInitial);
            return result;
        }
        /// <summary>
        /// 恢复控制器
        /// </summary>
        /// <param name="info"></param>
        /// <param name="hwlockMode"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public LockState SetHwLock(ControllerXCenter info, HwlockMode hwlockMode, string json = "")
        {
            // Overload for callers that already hold the controller entry, so no cache lookup or
            // empty-cache guard applies.
            return XCenterAPI.Instance.SetHwLock(info, hwlockMode, json);
        }
        /// <summary>
        /// 恢复控制器
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="hwlockMode"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public LockState SetHwLock(string ip,HwlockMode hwlockMode, string json = "")
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                // An empty cache yields a default LockState rather than null, so callers can read
                // it without a null check.
                return new LockState();
            }
            return XCenterAPI.Instance.SetHwLock(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), hwlockMode, json);
        }
        
        /// <summary>
        /// Writes the bin string to the given cabinets through MxPutCabinetRvCardBinAsyncXCenter;
        /// isRefreshCard defaults to true and is forwarded as is.
        /// </summary>
        public bool MxPutBinAsyncXCenter(string ip, List<ulong> idList, string bin, bool isRefreshCard=true)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.MxPutCabinetRvCardBinAsyncXCenter(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), idList, bin, isRefreshCard);
            return result;
        }
        /// <summary>
        /// 同步写
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="request"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public bool WriteData(string ipAddress, SelfTestWriteRequestCard request, int clientTimeout)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.Write(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ipAddress)), request, clientTimeout);
            return result;
        }
        /// <summary>
        /// 同步读
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="requestV1"></param>
        /// <returns></returns>
        public string ReadData(string ipAddress, SelfTestReadRequestCard requestV1)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                // Empty string doubles as the failure value, so callers cannot tell an empty reply
                // from an empty cache.
                return string.Empty;
            }
            var result = XCenterAPI.Instance.Read(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ipAddress)),requestV1);
            return result;
        }
        /// <summary>
        /// 发送卡同步写
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="request"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public bool SendcardWriteData(string ipAddress, SelfTestWriteRequestCard request, int clientTimeout)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.WriteSendcard(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ipAddress)), request, clientTimeout);
            return result;
        }
        /// <summary>
        /// 发送卡同步调试
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="requestV1"></param>
        /// <returns></returns>
        public string SendcardReadData(string ipAddress, SelfTestReadRequestCard requestV1)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                // GetXxControllerHwInfo relies on this empty result to skip setting the M3
                // version.
                return string.Empty;
            }
            var result = XCenterAPI.Instance.ReadSendcard(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ipAddress)), requestV1);
            return result;
        }
        /// <summary>
        /// 灭屏操作
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool PutSolid(string ip, List<ulong> idList)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.MxPutSolidXCenter(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), idList);
            return result;
        }
        /// <summary>
        /// 机箱重启
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool PutReboot(string ip, List<ulong> idList)
        {
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                // Only this method logs the empty-cache case; the others fail silently.
                LogHelper.WriteLog(new Common.Log.MsgInfo() { Content = "putreboot_IsXCenter_无设备", ErrLevel = ErrLevel.Error });

                return false;
            }
            var result = XCenterAPI.Instance.MxPutRestartXCenter(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), idList);
            return result;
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
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.PutReceiverCardUpdateXCenter(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), idList, moduleID, fileBytes);
            return result;
        }
        /// <summary>
        /// MxPutData
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="jsonStr"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool MxPutData(string ip, string jsonStr, string url)
        {
            // A second precondition, checked first: at least one equipment must be selected,
            // though the selection is not used to pick the target, which still comes from the IP.
            if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count == 0)
            {
                return false;
            }
            if (this.ControllerXCenters == null || this.ControllerXCenters.Count == 0)
            {
                return false;
            }
            var result = XCenterAPI.Instance.MxPUT(this.ControllerXCenters.FirstOrDefault(r => r.Ip.Equals(ip)), jsonStr, url);
            return result;
        }
    }
}
