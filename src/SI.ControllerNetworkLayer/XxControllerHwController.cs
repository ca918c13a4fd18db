/*
 * Reads a controller's hardware details, protocol version, output cards, lock state and IP
 * settings over its REST API. Each method builds the base URL from the device's IP, API port and
 * HTTPS flag, then sends a request with a 500 timeout argument. A nonzero result code counts as
 * failure, and the response's data field is parsed as JSON into the return type. Exceptions are
 * logged under the class tag and turned into null or false, so callers only ever see failure as an
 * empty result. When the selected equipment is an XCenter, the version check answers true without
 * a request and lock requests go to XCenterService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using CoreHelper;
using Frame.Utilities.Helper;
using HttpClient;
using Nova.SampleFrameWork.Log;
using RestSharp;
using SI.ControllerMode;
using SI.ControllerMode.Device;
using SI.ControllerMode.Enum;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.XCenter;
using Singleton;

namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// 标记显控/主控时的主机硬件信息
    /// 包含：主板厂商，型号，序列号，硬件版本，机器码，软件版本
    /// </summary>
    public class XxControllerHwController : AbstractService<XxControllerHwController>
    {
        /// <summary>
        /// Prefix written with every log line from this class.
        /// </summary>
        private static string Tag = "XxControllerHwController";

        /// <summary>
        /// 获取设备详细信息
        /// </summary>
        /// <returns></returns>
        public ControllerDetailInfo GetHw(XxDeviceInfo deviceInfo)
        {
            // Returns null for a null device, a null or failed response, or any exception, which
            // is logged first.
            try
            {
                if (deviceInfo == null)
                {
                    return null;
                }

                var url = RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);

                HttpResult httpResult = HttpRequestAccesser.HttpRequestNew( url + "/api/v1/device/hw", "", "GET", "application/json", null, 500);
                if (httpResult == null || httpResult.code != 0)
                {
                    return null;
                }

                ControllerDetailInfo controllerDetailInfo = JsonUtils.ToObject<ControllerDetailInfo>(httpResult?.data?.ToString());
                return controllerDetailInfo;
                

            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
                return null;
            }
        }
        public bool GetHwVersion(XxDeviceInfo deviceInfo)
        {
            try
            {
                // With an XCenter selected, no request is made and the newer protocol is assumed,
                // so callers go on to fetch output cards.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                    return true;

                var url = RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                // Returns true only when the device reports protocol version 1.1 or newer; the
                // info manager uses this to decide whether to ask for output cards.
                HttpResult httpResult = HttpRequestAccesser.HttpRequestNew( url + "/api/protocol/version", "", "GET", "application/json", null, 500);
                // Unlike GetHw there is no null check on the result, so a null response throws and
                // ends in the catch, returning false.
                if (httpResult.code != 0)
                {
                    return false;
                }
                // Example: data "V1.2" matches "V1.2", Substring(1) gives "1.2", which parses to
                // 1.2 >= 1.1, so true; "V1.0" gives 1.0 and false.
                Match match = Regex.Match(httpResult.data.ToString(), @"V\d+.\d+");
                string versionStr = match.Value;
                if (string.IsNullOrWhiteSpace(versionStr))
                {
                    return false;
                }
                double version = 1;
                // InvariantCulture makes the dot parse as the decimal separator whatever the
                // machine's locale; the initial 1 is overwritten by TryParse.
                if (double.TryParse(versionStr.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out version) && version >= 1.1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 获取控制器输出接口信息
        /// </summary>
        public List<ChildCardInfo> GetHwCards(XxDeviceInfo deviceInfo)
        {
            // Returns the output card list parsed from the response, or null on a nonzero code or
            // any exception.
            try
            {
                var url = RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                HttpResult httpResult = HttpRequestAccesser.HttpRequestNew( url + "/api/v1/device/outputcard/info", "", "GET", "application/json", null, 500);
                if (httpResult.code != 0)
                {
                    return null;
                }
                List<ChildCardInfo> cardInfos = JsonUtils.ToObject<List<ChildCardInfo>>(httpResult.data.ToString());
                return cardInfos;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 设置控制器硬件锁定
        /// </summary>
        public LockState SetHwLock(string ip, HwlockMode hwlockMode, string json = "")
        {
            // The mode's enum name is sent as the HTTP method string and json as the body, so each
            // HwlockMode member must name a verb the device accepts; GetLockState and the info
            // manager call this with Query.
            try
            {
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    // XCenter handles the whole request, including the ip lookup.
                    return NormalSingleton<XCenterService>.Instance.SetHwLock(ip, hwlockMode, json);
                }
                // The device is found by ip in XxDeviceInfoManagerService; an unknown ip is logged
                // and gives null.
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetHwLock failed ip=" + ip + " not exist");
                    return null;
                }
                var url = RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                HttpResult httpResult = HttpRequestAccesser.HttpRequestNew( url + "/api/v1/device/hw/lock", json, hwlockMode.ToString(), "application/json", null, 500);

                if (httpResult.code != 0)
                {
                    return null;
                }
                // A successful response without data gives null instead of an empty LockState.
                if (httpResult.data != null)
                    return JsonUtils.ToObject<LockState>(httpResult.data?.ToString());
                else
                    return null;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHwLock Exception =" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 获取设备IP信息
        /// </summary>
        public IpAddressData GetHwIpAddress(string ip)
        {
            try
            {
                // Takes an ip and resolves the device itself, so the ip must already be registered
                // with XxDeviceInfoManagerService.
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetHwIpAddress failed ip=" + ip + " not exist");
                    return null;
                }
                var url = RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                HttpResult httpResult = HttpRequestAccesser.HttpRequestNew( url + "/api/v1/device/hw/ipaddress", "", "GET", "application/json", null, 500);

                if (httpResult.code != 0)
                {
                    return null;
                }
                return JsonUtils.ToObject<IpAddressData>(httpResult.data.ToString());
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHwIpAddress Exception=" + ex.ToString());
                return null;
            }
        }
    }
}
