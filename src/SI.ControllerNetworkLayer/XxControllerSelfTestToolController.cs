/*
 * Reads and writes receiver-card register data for the self-test tool through a controller's REST
 * API. Each method resolves the device info and the controller info by IP. It refuses a controller
 * locked by an IP that is not one of this host's IPv4 addresses, serializes the request to JSON
 * and sends it with PUT to the read or write endpoint. GetV1 first hands off to the UServer or
 * XCenter service when that equipment type is selected, and GetCardV1 hands off to XCenter.
 * Failures, including exceptions, come back as an empty string or false rather than being thrown.
 */
using Nova.SampleFrameWork.Log;
using Frame.Utilities.Helper;
using HttpClient;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.NetWork;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.XCenter;
using Singleton;

namespace SI.ControllerNetworkLayer
{

    /// <summary>
    /// 自测工具控制类
    /// </summary>
    public class XxControllerSelfTestToolController : AbstractService<XxControllerSelfTestToolController>
    {
        /// <summary>
        /// Prefix for every log line written by this class.
        /// </summary>
        private static string Tag = "XxControllerSelfTestToolController";


        /// <summary>
        /// Get方式读取Reg参数
        /// </summary>
        /// <param name="requestV1"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public string GetV1(string ip, SelfTestReadRequestV1 requestV1, int? clientTimeout = 150000)
        {
            // UServer takes precedence over XCenter when both flags are set, and either path skips
            // the lookups and lock check below. The UServer request casts Address to int and
            // passes clientTimeout on, while the XCenter call does not use clientTimeout.
            try
            {
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<UServerService>.Instance.GetData(ip, new SelfTestReadUServer(requestV1.OutputIndex, requestV1.CardIndex, (int)requestV1.Address,requestV1.SubCardId, requestV1.DataLen), clientTimeout);
                }
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return NormalSingleton<XCenterService>.Instance.ReadData(ip, new SelfTestReadRequestCard(requestV1.OutputIndex, requestV1.CardIndex, requestV1.Address, requestV1.DataLen, requestV1.Offset,requestV1.SubCardId));
                }
                    // On the local path, both the discovered device (for address, port and scheme)
                    // and its controller info (for lock and connection mode) must exist.
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetV1 failed ip=" + ip + " not esixt requestV1=" + requestV1.ToString());
                    return "";
                }

                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("GetV1 failed ip={0} ModelId={1} XxControllerInfo not esixt requestV1={2}", ip, deviceInfo.ModelId, requestV1.ToString()));
                    return "";
                }

                // A controller is refused only when Locked is 1 and its lock IP is non-empty and
                // not among this host's IPv4 addresses. Example: Locked 1 with an empty lock IP
                // passes; Locked 1 with a lock IP that belongs to another host fails and writes a
                // log entry.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, string.Format("GetV1 failed ModelId={0} ip={1} locked requestV1={2}", deviceInfo.ModelId, ip, requestV1.ToString()));
                            return "";
                        }
                    }
                }
                if (controllerInfo.ConnectionMode== EquipmentConnectionMode.XctrlMenuAndLocation)
                {
                    // For XctrlMenuAndLocation controllers, 0x80000000 is added to the register
                    // address before the request is serialized.
                    requestV1.Address += 0x80000000;
                }


                string url = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort,deviceInfo.Https);
                string jsonStr = JsonUtils.ToJson(requestV1);

                // clientTimeout.Value throws if a caller passes null explicitly, and the catch
                // then returns an empty string; omitting the argument gives 150000. Reading also
                // uses PUT, with the request in the body.
                HttpClient.HttpResult result = HttpClient.HttpRequestAccesser.HttpRequestNew(url + "/api/v1/device/tool/read/rvcard/data", jsonStr, "PUT", "application/json", null, clientTimeout.Value);
                // Any HTTP result code other than None yields an empty string without a log line;
                // on success the response data is returned as text.
                if (result.code != HttpErrEnum.None)
                {
                    return "";
                }

                return result.data.ToString();
            }
            catch (System.Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetV1 Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());
                return "";
            }
            
        }

        /// <summary>
        /// Put方式写Reg参数
        /// </summary>
        /// <param name="requestV1"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public bool WriteV1(string ip,SelfTestWriteRequestV1 requestV1, int clientTimeout=30000)
        {
            // Writes go straight to the local REST path, with no UServer or XCenter branch and no
            // address adjustment; the same device, controller and lock checks apply as in GetV1.
            try
            {
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "WriteV1 failed ip=" + ip + " not esixt requestV1=" + requestV1.ToString());
                    return false;
                }

                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("WriteV1 failed ip={0} ModelId={1} XxControllerInfo not esixt requestV1={2}", ip, deviceInfo.ModelId, requestV1.ToString()));
                    return false;
                }

                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, string.Format("WriteV1 failed ip={0} ModelId={1} locked requestV1={2}", ip, deviceInfo.ModelId, requestV1.ToString()));
                            return false;
                        }
                    }
                }

                string url = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort,deviceInfo.Https);
                string jsonStr = JsonUtils.ToJson(requestV1);

                // Success is judged only by the HTTP result code; the response body is not
                // inspected.
                HttpClient.HttpResult result = HttpClient.HttpRequestAccesser.HttpRequestNew(url + "/api/v1/device/tool/write/rvcard/data", jsonStr, "PUT", "application/json",null,clientTimeout);

                if (result.code != HttpErrEnum.None)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "WriteV1 Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());
                return false;
            }
        }


        /// <summary>
        /// Get方式读取卡Reg参数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="requestV1"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public string GetCardV1(string ip, SelfTestReadRequestCard requestV1,int? clientTimeout=null)
        {
            // Only XCenter is handed off here, so a selected UServer still takes the local REST
            // path. A null clientTimeout falls back to 150000, so unlike in GetV1, passing null is
            // allowed.
            try
            {
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return NormalSingleton<XCenterService>.Instance.ReadData(ip, requestV1);
                }

                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetV1 failed ip=" + ip + " not esixt requestV1=" + requestV1.ToString());
                    return "";
                }

                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("GetV1 failed ip={0} ModelId={1} XxControllerInfo not esixt requestV1={2}", ip, deviceInfo.ModelId, requestV1.ToString()));
                    return "";
                }

                // Same lock rule as in GetV1: refused only when the lock IP is set and is not one
                // of this host's IPv4 addresses.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, string.Format("GetV1 failed ModelId={0} ip={1} locked requestV1={2}", deviceInfo.ModelId, ip, requestV1.ToString()));
                            return "";
                        }
                    }
                }
                // Same address adjustment as in GetV1, applied to the card request.
                if (controllerInfo.ConnectionMode == EquipmentConnectionMode.XctrlMenuAndLocation)
                {
                    requestV1.Address += 0x80000000;
                }

                string url = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort,deviceInfo.Https);
                string jsonStr = JsonUtils.ToJson(requestV1);

                HttpClient.HttpResult result = HttpClient.HttpRequestAccesser.HttpRequestNew(url + "/api/v1/device/tool/read/rvcard/data", jsonStr, "PUT", "application/json",null,clientTimeout ?? 150000);

                if (result.code != HttpErrEnum.None)
                {
                    return "";
                }

                return result.data.ToString();
            }
            catch (System.Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetV1 Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());
                return "";
            }

        }

        /// <summary>
        /// Put方式写卡Reg参数
        /// </summary>
        /// <param name="request"></param>
        /// <param name="clientTimeout"></param>
        /// <returns></returns>
        public bool WriteCardV1(string ip,SelfTestWriteRequestCard request, int clientTimeout = 30000)
        {
            // Same checks and endpoint as WriteV1, sending the card write request instead; returns
            // true only when the HTTP result code is None.
            try
            {
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "WriteV1 failed ip=" + ip + " not esixt requestV1=" + request.ToString());
                    return false;
                }

                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("WriteV1 failed ip={0} ModelId={1} XxControllerInfo not esixt request={2}", ip, deviceInfo.ModelId, request.ToString()));
                    return false;
                }

                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, string.Format("WriteV1 failed ip={0} ModelId={1} locked request={2}", ip, deviceInfo.ModelId, request.ToString()));
                            return false;
                        }
                    }
                }

                string url = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort,deviceInfo.Https);
                string jsonStr = JsonUtils.ToJson(request);

                HttpClient.HttpResult result = HttpClient.HttpRequestAccesser.HttpRequestNew(url + "/api/v1/device/tool/write/rvcard/data", jsonStr, "PUT", "application/json", null, clientTimeout);

                if (result.code != HttpErrEnum.None)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "WriteV1 Exception=" + ex.ToString() + " request=" + request.ToString());
                return false;
            }
        }
    }
}
