/*
 * Wraps the XCenter service's HTTP API for discovering controllers, reading hardware, lock,
 * cabinet and display data, and pushing cabinet operations, configuration bins, files and card
 * reads or writes. Every URL is built by RestHelper.GetXCenterBaseUrl. Requests go either through
 * HttpRequestAccesser, whose result carries a code that must be 0 for success, or through a
 * RestClient, whose response must be HTTP 200 and then pass RestHelper.ProcessResponse. A device
 * is addressed by a device-key header built by GetHeder or SetHeader from its Ip and ApiPort. Most
 * state-changing calls first look up the controller in a manager singleton and refuse to act when
 * a lock is held from another machine. The request methods catch exceptions and report failure as
 * null, false, an empty list or an empty string.
 */
using RestSharp;
using SI.ControllerMode;
using SI.ControllerMode.Enum;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.XCenter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Nova.SampleFrameWork.Log;
using Frame.Utilities.Helper;
using HttpClient;
using CoreHelper;
using Common.Log;
using static SI.ControllerMode.NetWork.NetWorkOperUtils;
using SI.ControllerMode.NetWork;


namespace SI.ControllerNetworkLayer.XCenter
{
    public class XCenterAPI : Singleton.AbstractService<XCenterAPI>
    {
        /// <summary>
        /// Log tag passed with each DefaultLogger entry written by this class.
        /// </summary>
        static string Tag = "XCenterAPI";

        /// <summary>
        /// Fetches the device list without a device-key header, because no device is chosen yet.
        /// The response data is an object with one property whose value is the list; GetJsonObjVal
        /// unwraps it to text, which is then deserialized again. A null response, a nonzero code, a
        /// list that deserializes to null and an empty list all return null, so callers can't tell
        /// "no devices" from a failure. Exceptions are logged and also give null.
        /// </summary>
        public List<ControllerMode.XxController.XCenter.ControllerXCenter> GetControllerList()
        {
            try
            {
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/xcenter/device/device-list");
                var res = HttpRequestAccesser.HttpRequestNew(url, "", "GET", "application/json", null, 500, "");
                if (res == null) return null;
                if (res.code != 0) return null;

                // Example: data {"list":[a,b]} is unwrapped to the text of [a,b] and becomes a
                // two-element list. If data has more than one property, GetJsonObjVal throws, and
                // the catch turns that into null.
                var strList = JsonUtils.ToObject<List<ControllerMode.XxController.XCenter.ControllerXCenter>>(GetJsonObjVal(res.data.ToString()));
                if (strList == null || strList.Count == 0)
                {
                    return null;
                }
                return strList;
            }
            catch(Exception _err)
            {
                DefaultLogger.Instance.Log(Tag, "设备发现XCenter,控制器列表" + _err.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reads the hardware detail of one device, routed by the device-key header from GetHeder.
        /// A null deviceInfo returns null before any request is made. A null response or nonzero
        /// code also gives null, and exceptions are logged and give null.
        /// </summary>
        public ControllerDetailInfo GetDetail(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo)
        {
            try
            {
                if (deviceInfo == null) return null;
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/hw");
                var res = HttpRequestAccesser.HttpRequestWithHeader(url, "", "GET", "application/json", 500, GetHeder(deviceInfo));
                if (res == null) return null;
                if (res.code != 0) return null;
                // data is read null-conditionally, so an absent data field passes null to
                // JsonUtils.ToObject instead of throwing at this line.
                var data = JsonUtils.ToObject<ControllerDetailInfo>(res.data?.ToString());

                return data;

            }
            catch (Exception ex)

            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取板卡状态
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public List<ChildCardInfo> GetHwCards(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo)
        {
            try
            {
                // Reads output-card info for the device. A nonzero code gives null. Any exception,
                // including one from a null response or null data, is logged under the GetHw label
                // and gives null.
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/outputcard/info");
                var res = HttpRequestAccesser.HttpRequestWithHeader(url, "", "GET", "application/json", 500, GetHeder(deviceInfo));
                if (res.code != 0) return null;
                return JsonUtils.ToObject<List<ChildCardInfo>>(res.data.ToString());
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reads the protocol version text and reports whether it is at least 1.1. The first match
        /// of V, digits, any one character and digits is taken; the V is cut off and the rest is
        /// parsed with the invariant culture. Example: V1.2 gives 1.2 and true; V1.0 gives 1.0 and
        /// false; V1.10 parses as 1.1 and so gives true. No match, a failed parse and exceptions
        /// give false.
        /// </summary>
        public bool GetHwVersion(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo)
        {
            try
            {
                string url = RestHelper.GetXCenterBaseUrl("/api/protocol/version");
                var res = HttpRequestAccesser.HttpRequestWithHeader(url, "", "GET", "application/json", 500, GetHeder(deviceInfo));
                if (res?.code != 0) return true;
                Match match = Regex.Match(res.data.ToString(), @"V\d+.\d+");  //\d+代表一位或多位数字  匹配字符串中的数字值  
                string value = match.Value;

                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }

                double version = 1;
                // If TryParse fails, this block is skipped and the method reaches return false. An
                // example is V1-2, which the pattern accepts because its dot matches any
                // character. The initial 1 is overwritten in either case.
                if (double.TryParse(value.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                {
                    if (version >= 1.1)
                        return true;
                    return false;
                }

            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHw Exception" + ex.ToString());
            }
            return false;

        }

        /// <summary>
        /// 获取设备、IPv4 地址列表
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public IpAddressData GetHwIpAddress(ControllerMode.XxController.XCenter.ControllerXCenter deviceinfo)
        {
            try
            {
                // Reads the device's IPv4 address data. A null response or nonzero code gives
                // null, as do exceptions, which are logged.
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/hw/ipaddress");
                var res = HttpRequestAccesser.HttpRequestWithHeader(url, "", "GET", "application/json", 500, GetHeder(deviceinfo));
                if (res == null || res.code != 0) return null;
                return JsonUtils.ToObject<IpAddressData>(res.data.ToString());

            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHwIpAddress Exception=" + ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// 读取当前获取锁定状态
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public LockState SetHwLock(ControllerMode.XxController.XCenter.ControllerXCenter info, HwlockMode hwlockMode, string json = "")
        {
            try
            {
                // Unlike the cabinet write calls, no controller lookup or lock check comes before
                // this request.
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/hw/lock");
                // The HTTP method sent is the name of the HwlockMode value, and json, empty by
                // default, is the body. A null response, a nonzero code or null data returns null.
                var res = HttpRequestAccesser.HttpRequestWithHeader(url, json, hwlockMode.ToString(), "application/json", 500, GetHeder(info));
                if (res == null || res.code != 0) return null;
                if (res.data != null)
                    return JsonUtils.ToObject<LockState>(res.data.ToString());
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetHwLock Exception =" + ex.ToString());
            }
            return null;
        }

        /// <summary> 对设备、箱体状态进行操作
        /// 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool MxPostCabinetStateOp(ControllerMode.XxController.XCenter.ControllerXCenter info, int op)
        {
            try
            {
                // The controller is looked up by Ip in XxControllerInfoManagerService; an unknown
                // controller returns false without sending any request.
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(info.Ip);
                if (controller == null)
                {
                    return false;
                }
                // This lock rule is shared by the write calls in this class. The request is
                // refused only when the controller is locked (Locked == 1) by a nonempty Ip that
                // is not one of this machine's IPv4 addresses. A missing LockState, an unlocked
                // controller, an empty lock Ip, or a lock held from a local address all let the
                // call go ahead.
                if (controller.LockState != null)
                {
                    if (controller.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controller.LockState.Ip))
                        {
                            if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                            {

                                return false;
                            }

                        }

                    }
                }
                // Only the base URL is passed here. The path is set as the request's Resource so
                // RestSharp can fill the {op} segment.
                string url = RestHelper.GetXCenterBaseUrl("");

                var client = new RestClient(url);
                var requestPost = new RestRequest(Method.POST) { Resource = "/api/v1/device/cabinet/state?op={op}" };
                SetHeader(info, requestPost);
                // Example: op 3 turns the resource into /api/v1/device/cabinet/state?op=3.
                requestPost.AddUrlSegment("op", op);
                var responsePost = client.Execute(requestPost);
                // Success needs both HTTP 200 and RestHelper.ProcessResponse accepting the body.
                // The content it fills through ref is not used here.
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }
                var contentPost = responsePost.Content;
                string content = "";

                if (!RestHelper.ProcessResponse(contentPost, ref content))
                {
                    return false;
                }
                return true;

            }
            catch
            {
                // Any exception is swallowed without logging and reported as false.
                return false;
            }

        }

        /// <summary>对设备、箱体状态进行操作
        /// 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool MxPostCabinetLocation(ControllerMode.XxController.XCenter.ControllerXCenter info, ulong cabinetId, bool isInitial)
        {
            try
            {
                // Uses the same controller lookup and lock rule as MxPostCabinetStateOp before
                // posting the reset-position request.
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(info.Ip);
                if (controller == null)
                {
                    return false;
                }
                if (controller.LockState != null)
                {
                    if (controller.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controller.LockState.Ip))
                        {
                            if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                            {

                                return false;
                            }

                        }

                    }
                }
                string url = RestHelper.GetXCenterBaseUrl("");

                var client = new RestClient(url);

                var requestPost = new RestRequest("/api/v1/screen/cabinet/resetPosition", Method.POST);
                SetHeader(info, requestPost);
                // The JSON body is built by string concatenation, and ToString().ToLower() turns
                // the bool into the JSON literal true or false. Example: cabinetId 12 and
                // isInitial true give {"cabinet": 12,"isInitial": true}.
                requestPost.AddParameter("undefined", "{\"cabinet\": " + cabinetId + ",\"isInitial\": " + isInitial.ToString().ToLower() + "}", ParameterType.RequestBody);

                var responsePost = client.Execute(requestPost);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }
                var contentPost = responsePost.Content;
                string content = "";

                if (!RestHelper.ProcessResponse(contentPost, ref content))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 读取箱体参数
        /// /api/v1/device/cabinet
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<JsonCabinetInfo> GetCabinet(ControllerMode.XxController.XCenter.ControllerXCenter info)
        {
            try
            {

                // Reads cabinet parameters for the device. A non-200 status and a rejected body
                // both return an empty list, while an exception returns null, so callers must
                // handle both forms of failure.
                var restUrl = RestHelper.GetXCenterBaseUrl("");


                var client = new RestClient(restUrl);
                var request = new RestRequest("/api/v1/device/cabinet", Method.GET);
                SetHeader(info, request);
                var responsePost = client.Execute(request);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // An empty list here signals an HTTP failure; null is kept for exceptions.
                    return new List<JsonCabinetInfo>();
                }
                var content = responsePost.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    return new List<JsonCabinetInfo>();
                }
                // Deserializes the payload that ProcessResponse extracted, not the raw response
                // content.
                return JsonUtils.ToObject<List<JsonCabinetInfo>>(data);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// post  /api/v1/device/cabinet/irregular
        /// </summary>
        /// <param name="xCenter"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public List<IrregularCabinetReadInfo> GetCabinetBinRcfgx2(ControllerMode.XxController.XCenter.ControllerXCenter info, List<ulong> idList)
        {
            try
            {
                // Posts the cabinet ids and reads back irregular-cabinet parameters. Example:
                // idList [1, 2] is sent as an object whose ids property holds [1,2]. An HTTP
                // failure or a ProcessResponse failure is logged with the response content and
                // gives an empty list. An exception is logged and gives null.
                var url = RestHelper.GetXCenterBaseUrl("/api/v1/device/cabinet/irregular/param/obtain");
                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                SetHeader(info, request);
                request.AddHeader("Content-Type", "application/json");
                var dic = new Dictionary<string, List<ulong>>
                {
                    ["ids"] = idList
                };
                var json = JsonUtils.ToJson(dic);
                // With ParameterType.RequestBody, RestSharp uses the parameter name as the body's
                // content type, so the name here is the media type.
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                var response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    LogHelper.WriteLog("异形箱体回读接口响应状态失败：", response.Content);
                    return new List<IrregularCabinetReadInfo>(); ;
                }

                var content = response.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    LogHelper.WriteLog("异形箱体回读接口GetCabinetBinRcfgx2,响应失败：", response.Content);
                    return new List<IrregularCabinetReadInfo>(); ;
                }
                return JsonUtils.ToObject<List<IrregularCabinetReadInfo>>(data);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("异形箱体回读接口GetCabinetBinRcfgx2", ex);
                return null;
            }
        }

        /// <summary>
        /// post  "/api/v1/device/cabinet/get/scanBoardRunLineTable"
        /// </summary>
        /// <param name="xCenter"></param>
        /// <param name="jsonRcfg"></param>
        /// <returns></returns>
        public byte[] GetRunlineTable(string json)
        {
            try
            {
                // Sends an rcfgx2 text to the service and gets back the scan-board run-line table
                // as bytes. No device-key header is added, so this call is not tied to a device.
                // The reply's data must be an object with exactly one property whose value is
                // Base64 text, which is decoded and returned. HTTP and ProcessResponse failures
                // are logged and give null.
                var url = RestHelper.GetXCenterBaseUrl(UrlsConstantsXCenter.GetRunLineTable);
                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var dic = new Dictionary<string, string>();
                // json is wrapped as a string value, not embedded as an object, so the body is an
                // object with one property, rcfgx2, that holds the text.
                dic["rcfgx2"] = json;
                var json2 = JsonUtils.ToJson(dic);
                request.AddParameter("application/json", json2, ParameterType.RequestBody);
                var response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    LogHelper.WriteLog(new MsgInfo() { Content = $"{UrlsConstantsXCenter.GetRunLineTable}接口响应状态失败：code={response.StatusCode},{response.Content}" });
                    return null;
                }

                var content = response.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    LogHelper.WriteLog(new MsgInfo() { Content = $"{UrlsConstantsXCenter.GetRunLineTable}接口响应状态失败：code={response.StatusCode},{response.Content},ProcessResponse" });
                    return null;
                }
                var bScanBoardRunLineTable = JsonUtils.ToObject<Dictionary<string, object>>(data);
                // A reply object that is empty or fails to deserialize gives null without logging.
                if (bScanBoardRunLineTable == null || bScanBoardRunLineTable.Count == 0)
                {
                    return null;
                }
                // SingleOrDefault throws if the reply has more than one property, and
                // FromBase64String throws on text that is not Base64. Both land in the catch,
                // which logs the message and returns null.
                return Convert.FromBase64String(bScanBoardRunLineTable.SingleOrDefault().Value.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(new MsgInfo() { Content = "GetRunlineTable失败：" + ex.Message });
                return null;
            }
        }

        public string ParseRunlineTable(byte[] bin, byte[] runlinBin)
        {
            try
            {
                // Works in the opposite direction to GetRunlineTable. It sends the bin and a
                // run-line table, both Base64-encoded into one JSON object, and returns the rcfgx2
                // text the service produces. A null array makes ToBase64String throw, which is
                // logged and gives null.
                var url = RestHelper.GetXCenterBaseUrl(UrlsConstantsXCenter.ParseRunLineTable);
                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                var dic = new Dictionary<string, string>();
                dic["bin"] = Convert.ToBase64String(bin);
                dic["scanBoardRunLineTable"] = Convert.ToBase64String(runlinBin);
                var json2 = JsonUtils.ToJson(dic);
                request.AddParameter("application/json", json2, ParameterType.RequestBody);
                var response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    LogHelper.WriteLog(new MsgInfo() { Content = $"{UrlsConstantsXCenter.ParseRunLineTable}接口响应状态失败：code={response.StatusCode},{response.Content}" });
                    return null;
                }

                var content = response.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    LogHelper.WriteLog(new MsgInfo() { Content = $"{UrlsConstantsXCenter.ParseRunLineTable}接口响应状态失败：code={response.StatusCode},{response.Content},ProcessResponse" });
                    return null;
                }
                var rcfgx2 = JsonUtils.ToObject<Dictionary<string, object>>(data);
                if (rcfgx2 == null || rcfgx2.Count == 0)
                {
                    return null;
                }
                // Indexing throws if the reply has no rcfgx2 key, and the catch turns that into
                // null.
                return rcfgx2["rcfgx2"].ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(new MsgInfo() { Content = "ParseRunlineTable失败：/api/v1/device/cabinet/parse/scanBoardRunLineTable，" + ex.Message });
                return null;
            }

        }


        /// <summary>
        /// 读取箱体参数 /api/v1/device/cabinet
        ///
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<JsonCabinetBasicProp> GetCabinetBaseinfo(ControllerMode.XxController.XCenter.ControllerXCenter info)
        {
            try
            {
                // Reads basic cabinet properties. Failures map differently from GetCabinet:
                // non-200 gives null, a rejected body gives an empty list, and exceptions give
                // null.
                var restUrl = RestHelper.GetXCenterBaseUrl("");


                var client = new RestClient(restUrl);
                var request = new RestRequest("/api/v1/device/cabinet/baseinfo", Method.GET);
                SetHeader(info, request);
                var responsePost = client.Execute(request);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                var content = responsePost.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    return new List<JsonCabinetBasicProp>();
                }
                return JsonUtils.ToObject<List<JsonCabinetBasicProp>>(data);

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 读取获取发送卡扫描板的扫描方向和级联位置
        ///
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<XServerDisplayParams> GetXServerDisplayParams(ControllerMode.XxController.XCenter.ControllerXCenter info)
        {
            try
            {
                // Reads display parameters for the device, with the same failure mapping as
                // GetCabinetBaseinfo: non-200 gives null, a rejected body gives an empty list, and
                // an exception gives null.
                var restUrl = RestHelper.GetXCenterBaseUrl("");


                var client = new RestClient(restUrl);
                var request = new RestRequest("/api/v1/device/cabinet/displayparams", Method.GET);
                SetHeader(info, request);
                var responsePost = client.Execute(request);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return null;
                }
                var content = responsePost.Content;
                string data = "";

                if (!RestHelper.ProcessResponse(content, ref data))
                {
                    return new List<XServerDisplayParams>();
                }
                return JsonUtils.ToObject<List<XServerDisplayParams>>(data);

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Runs its work through Run on a separate background thread, then blocks in Task.WaitAll
        /// until that work ends, so callers get a synchronous result. The lambda writes res, which
        /// is captured from this method, and WaitAll ensures that write has happened before res is
        /// returned. The lambda catches its own exceptions, so the task completes normally and
        /// WaitAll does not throw for them.
        /// </summary>
        public bool MxPutCabinetRvCardBinAsyncXCenter(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, List<ulong> idList, string bin, bool isRefreshCard = true)
        {
            bool res = false;

            Task.WaitAll(

                Run(() =>
                {
                    try
                    {
                        // Here the controller comes from EquipmentManagerService, while the id
                        // check below uses XxControllerInfoManagerService, so both must know the
                        // device's Ip.
                        var controller = Singleton.NormalSingleton<SI.ControllerMode.EquipmentManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                        if (controller == null)
                        {
                            DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + deviceInfo.Ip + " XxControllerInfo not exist");
                            res = false;
                            return;
                        }
                        // Check(Ip, idList) must return true; otherwise the upload stops and res
                        // stays false.
                        if (!Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.Check(deviceInfo.Ip, idList))
                        {
                            DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed idList=" + idList + " not exist");
                            res = false;
                            return;

                        }
                        // Applies the lock rule described in MxPostCabinetStateOp.
                        if (controller != null)
                        {
                            if (controller.LockState.Locked == 1)
                            {
                                if (!string.IsNullOrEmpty(controller.LockState.Ip))
                                {
                                    if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                                    {
                                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + deviceInfo.Ip + " locked");
                                        res = false;
                                        return;
                                    }

                                }

                            }
                        }

                        string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/cabinet/rvcardbin");

                        Dictionary<string, object> dic = new Dictionary<string, object> { };
                        dic["idList"] = idList; //箱体ID列表
                        dic["bin"] = bin;
                        // The service takes the inverted flag, so the default isRefreshCard true
                        // sends notRefreshCard false. Example: idList [4], bin B and isRefreshCard
                        // false put idList [4], bin B and notRefreshCard true in the body.
                        dic["notRefreshCard"] = !isRefreshCard;
                        var jsonStr = JsonUtils.ToJson(dic);  //发送到接口

                        // 150000 is passed in the same argument slot where Write passes
                        // clientTimeout. Only code 0 sets res to true.
                        var res1 = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", 150000, GetHeder(deviceInfo));
                        if (res1.code != 0)
                        {
                            res = false;
                        }
                        else
                        {
                            res = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and mapped to false inside the thread, so
                        // nothing propagates through WaitAll.
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync Exception =" + ex.ToString());
                        res = false;
                    }

                })
                );
            return res;
        }
        /// <summary>
        /// Writes rvcard data through the tool write endpoint. The controller lookup and lock rule
        /// match MxPostCabinetStateOp. The request object is serialized as it is, and
        /// clientTimeout, 30000 by default, is passed to the accessor. Only code 0 returns true;
        /// exceptions are logged with the request and give false.
        /// </summary>
        public bool Write(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, SelfTestWriteRequestCard request, int clientTimeout = 30000)
        {
            try
            {
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    return false;
                }
                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {

                            return false;
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/tool/write/rvcard/data");
                string jsonStr = JsonUtils.ToJson(request);  //发送到接口
                var res1 = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", clientTimeout, GetHeder(deviceInfo));
                if (res1.code != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "WriteV1 Exception=" + ex.ToString() + " request=" + request.ToString());
            }
            return false;
        }
        /// <summary>
        /// Reads rvcard data and returns the response data as text. An empty string means an
        /// unknown controller, a foreign lock, a null response, a nonzero code or an exception, so
        /// it can't be told apart from empty data.
        /// </summary>
        public string Read(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, SelfTestReadRequestCard requestV1, int? clientTimeout = null)
        {
            try
            {
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    return "";
                }
                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {

                            return "";
                        }

                    }

                }
                // For controllers connected over the network, 0x80000000 is added to Address
                // before serialization. This changes the caller's requestV1, so reusing the same
                // object for a second Read adds the value again.
                if (controller.ConnectionMode == EquipmentConnectionMode.NetWork)
                {
                    requestV1.Address += 0x80000000;
                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/tool/read/rvcard/data");
                string jsonStr = JsonUtils.ToJson(requestV1);  //发送到接口

                var res2 = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", 150000, GetHeder(deviceInfo));

                if (res2 == null || res2.code != 0)
                {
                    return "";
                }
                // The text form of data is returned unchanged, and callers parse it.
                return res2.data.ToString();
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetV1 Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());

            }
            return "";
        }

        /// <summary>
        /// Same flow as Write, against the sendcard write endpoint: controller lookup, lock rule,
        /// PUT with clientTimeout, and true only for code 0.
        /// </summary>
        public bool WriteSendcard(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, SelfTestWriteRequestCard request, int clientTimeout = 30000)
        {
            try
            {
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    return false;
                }
                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {

                            return false;
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/tool/write/sendcard/data");
                string jsonStr = JsonUtils.ToJson(request);  //发送到接口
                var res1 = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", clientTimeout, GetHeder(deviceInfo));
                if (res1.code != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "WriteV1 Exception=" + ex.ToString() + " request=" + request.ToString());
            }
            return false;
        }
        /// <summary>
        /// Same flow as Read, against the sendcard read endpoint, with two differences. Address is
        /// not adjusted for network connection mode, and a null response ends in the catch, which
        /// logs and returns an empty string.
        /// </summary>
        public string ReadSendcard(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, SelfTestReadRequestCard requestV1, int? clientTimeout = null)
        {
            try
            {
                var controller = Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    return "";
                }
                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {

                            return "";
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/tool/read/sendcard/data");
                string jsonStr = JsonUtils.ToJson(requestV1);  //发送到接口

                var res2 = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", 150000, GetHeder(deviceInfo));
                if (res2.code != 0)
                {
                    return "";
                }
                return res2.data.ToString();
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetV1 Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());

            }
            return "";
        }

        /// <summary>
        /// Sends a PUT to the cabinet solid endpoint for the given ids. It first does the
        /// EquipmentManagerService lookup, the XxControllerInfoManagerService id Check and the lock
        /// rule. Example: ids [1, 2] give a body with idList [1,2] and type 1.
        /// </summary>
        public bool MxPutSolidXCenter(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, List<ulong> idList)
        {
            try
            {
                var controller = Singleton.NormalSingleton<SI.ControllerMode.EquipmentManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid failed ip=" + deviceInfo.Ip + " XxControllerInfo not esixt");
                    return false;
                }
                if (!Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.Check(deviceInfo.Ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid failed idList=" + idList + " check failed");
                    return false;
                }

                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutSolid failed ip=" + deviceInfo.Ip + " locked");
                            return false;
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/cabinet/solid");

                Dictionary<string, object> dic = new Dictionary<string, object> { };
                dic["idList"] = idList; //箱体ID列表
                dic["type"] = 1; //箱体类型
                var jsonStr = JsonUtils.ToJson(dic);  //发送到接口


                // 25000 is passed in the accessor's timeout slot, shorter than the 150000 used by
                // the reboot and bin calls. Only code 0 counts as success.
                var responsePost = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", 25000, GetHeder(deviceInfo));
                if (responsePost.code != 0)
                {
                    DefaultLogger.Instance.Log(Tag, $"PutSolid ProcessResponse failed StatusCode={responsePost.code}");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutSolid Exception=" + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Sends a PUT to the cabinet reboot endpoint with only idList in the body, after the same
        /// lookup, id Check and lock rule as MxPutSolidXCenter. 150000 is passed as the timeout,
        /// and code 0 is success.
        /// </summary>
        public bool MxPutRestartXCenter(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, List<ulong> idList)
        {
            try
            {
                var controller = Singleton.NormalSingleton<SI.ControllerMode.EquipmentManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot failed ip=" + deviceInfo.Ip + " XxControllerInfo not esixt");
                    return false;
                }
                if (!Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.Check(deviceInfo.Ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot failed idList=" + idList + " check failed");
                    return false;
                }

                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutReboot failed ip=" + deviceInfo.Ip + " locked");
                            return false;
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("/api/v1/device/cabinet/reboot");

                Dictionary<string, object> dic = new Dictionary<string, object> { };
                dic["idList"] = idList; //箱体ID列表
                var jsonStr = JsonUtils.ToJson(dic);  //发送到接口


                var responsePost = HttpRequestAccesser.HttpRequestWithHeader(url, jsonStr, "PUT", "application/json", 150000, GetHeder(deviceInfo));
                if (responsePost.code != 0)
                {
                    DefaultLogger.Instance.Log(Tag, $"PutSolid ProcessResponse failed StatusCode={responsePost.code}");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutReboot Exception =" + ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// Uploads a file to the listed cabinets as raw bytes, after the same lookup, id Check and
        /// lock rule as MxPutSolidXCenter. Ids and moduleID travel as URL segments. The RestClient
        /// timeout is 600000 ms, ten minutes. Success needs HTTP 200 and ProcessResponse accepting
        /// the content; each failure is logged and gives false.
        /// </summary>
        public bool PutReceiverCardUpdateXCenter(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, List<ulong> idList, ushort moduleID, byte[] fileBytes)
        {
            try
            {

                var controller = Singleton.NormalSingleton<SI.ControllerMode.EquipmentManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate failed ip=" + deviceInfo.Ip + " XxControllerInfo not esixt");
                    return false;
                }
                if (!Singleton.NormalSingleton<XxControllerInfoManagerService>.Instance.Check(deviceInfo.Ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate failed idList=" + idList + " check failed");
                    return false;
                }

                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutReceiverCardUpdate failed ip=" + deviceInfo.Ip + " locked");
                            return false;
                        }

                    }

                }
                string url = RestHelper.GetXCenterBaseUrl("");

                RestClient client = new RestClient(url);
                client.Timeout = 600000;
                var requestPost = new RestRequest(Method.PUT) { Resource = "/api/v1/device/cabinet/rvupdate?id={id}&moduleID={moduleID}&token={token}" };
                // Ids are joined with commas into one segment value. Example: idList [3, 7] and
                // moduleID 2 put the text 3,7 in the id segment and 2 in the moduleID segment.
                var idStrng = String.Join(",", idList);
                requestPost.AddUrlSegment("id", idStrng); //箱体ID
                requestPost.AddUrlSegment("moduleID", moduleID); //文件类型

                // fileBytes is sent unchanged as the body. With RequestBody, the name
                // application/octet-stream becomes its content type.
                requestPost.AddParameter("application/octet-stream", fileBytes, ParameterType.RequestBody);

                SetHeader(deviceInfo, requestPost);
                var responsePost = client.Execute(requestPost);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, $"PutReceiverCardUpdate ProcessResponse failed StatusCode={responsePost.StatusCode}");
                    return false;
                }
                var contentPost = responsePost.Content;
                string content = "";

                if (!RestHelper.ProcessResponse(contentPost, ref content))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate Exception=" + ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// Sends a PUT of jsonStr to a caller-supplied relative url on the XCenter base, with the
        /// device-key header. The controller lookup uses EquipmentManagerService and the lock rule
        /// applies, but there is no cabinet id check. Success needs HTTP 200 and ProcessResponse
        /// accepting the reply.
        /// </summary>
        public bool MxPUT(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo, string jsonStr, string url)
        {
            try
            {
                var controller = Singleton.NormalSingleton<SI.ControllerMode.EquipmentManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controller == null)
                {
                    DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + deviceInfo.Ip + " XxControllerInfo not exist");
                    return false;
                }
                if (controller.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controller.LockState.Ip))
                    {
                        if (!ControllerMode.NetWork.NetWorkOperUtils.GetLocalIpV4List().Contains(controller.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + deviceInfo.Ip + " locked");
                            return false;
                        }

                    }

                }
                string restUrl = RestHelper.GetXCenterBaseUrl("");


                var client = new RestClient(restUrl);
                // url is relative to the base URL, for example /api/v1/device/cabinet/solid. The
                // body is jsonStr unchanged, with content type application/json.
                var requestPost = new RestRequest(url, Method.PUT);

                SetHeader(deviceInfo, requestPost);
                requestPost.AddParameter("application/json", jsonStr, ParameterType.RequestBody);

                var responsePost = client.Execute(requestPost);
                if (responsePost.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, $"MxPutCabinetRvCardBinAsync ProcessResponse failed StatusCode={responsePost.StatusCode}");
                    return false;
                }
                var contentPost = responsePost.Content;
                string content = "";

                if (!RestHelper.ProcessResponse(contentPost, ref content))
                {
                    DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync Exception =" + ex.ToString());

            }

            return false;
        }

        /// <summary>
        /// Unwraps a JSON object that has exactly one property and returns that property's value as
        /// text. A null or empty object gives null. More than one property makes SingleOrDefault
        /// throw, and this method does not catch it. Example: {"list":[1]} returns the text of [1],
        /// whose exact form depends on the value type JsonUtils produces.
        /// </summary>
        public string GetJsonObjVal(string val)
        {
            var dic = JsonUtils.ToObject<Dictionary<string, object>>(val);
            if (dic == null || dic.Count == 0)
            {
                return null;
            }
            return dic.SingleOrDefault().Value.ToString();
        }


        /// <summary>
        /// Builds the device-key header map used with HttpRequestAccesser. For an Ip starting with
        /// M3/, the key is the Ip alone; otherwise it is Ip:ApiPort. Example: Ip host with ApiPort
        /// 8080 gives host:8080, and Ip M3/x gives M3/x. A null deviceInfo returns null, so the
        /// accessor receives no header map.
        /// </summary>
        public Dictionary<string, string> GetHeder(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo)
        {
            if (deviceInfo == null)
            {
                return null;
            }
            else if (IsM3(deviceInfo))
            {
                return new Dictionary<string, string>
                {
                    { "device-key", deviceInfo.Ip ?? "" }
                };
            }
            else
            {
                return new Dictionary<string, string>
                {
                    { "device-key", deviceInfo.Ip+":"+deviceInfo.ApiPort }
                };
            }
        }

        /// <summary>
        /// A null deviceInfo gives false. A non-null deviceInfo with a null Ip makes StartsWith
        /// throw NullReferenceException, so callers must supply an Ip.
        /// </summary>
        public bool IsM3(ControllerMode.XxController.XCenter.ControllerXCenter deviceInfo)
        {
            if (deviceInfo == null)
            {
                return false;
            }
            else
            {
                return deviceInfo.Ip.StartsWith("M3/");
            }

        }

        /// <summary>
        /// RestSharp counterpart of GetHeder: adds the same device-key header to the request, or
        /// adds nothing when info is null.
        /// </summary>
        private void SetHeader(ControllerMode.XxController.XCenter.ControllerXCenter info, RestRequest requestPost)
        {
            if (info == null)
            {
            }
            else
            {
                if (IsM3(info))
                {
                    requestPost.AddHeader("device-key", info.Ip ?? "");
                }
                else
                {
                    requestPost.AddHeader("device-key", info.Ip + ":" + info.ApiPort);
                }
            }
        }


        /// <summary>
        /// Runs action on a new background thread and exposes its completion as a Task through a
        /// TaskCompletionSource. IsBackground means the thread does not keep the process alive. If
        /// action throws, the exception is stored in the task, so a waiter such as Task.WaitAll
        /// rethrows it wrapped in an AggregateException.
        /// </summary>
        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            new Thread(() =>
            {
                try
                {
                    action();
                    // SetResult is called only after action returns, so the task completes exactly
                    // when the work is done.
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            })
            { IsBackground = true }.Start();
            return tcs.Task;
        }
    }
}
