/*
 * Sends cabinet and receiver-card commands and queries to a controller device found by its IP.
 * Most operations look up the device record in XxDeviceInfoManagerService, and write operations
 * also look up the controller record and its lock state. They then build a base URL from the
 * device's Ip, ApiPort and Https values and send one HTTP request. Replies are read through
 * CoreHelper.RestHelper.ProcessResponse or an XServerResponse envelope. Several operations first
 * check SelectedEquipmentManager and forward to UServerService or XCenterService instead. Failures
 * are logged and mostly returned as false or null, and some methods run their work on a background
 * thread from Run and block until it ends.
 */
#pragma warning disable 1591
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Log;
using Frame.Utilities.Helper;
using HttpClient;
using Newtonsoft.Json;
using Nova.SampleFrameWork.Log;
using RestSharp;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.NetWork;
using SI.ControllerMode.XxController;
using SI.ControllerNetworkLayer.XCenter;
using Singleton;


namespace SI.ControllerNetworkLayer
{
    /// <summary>
    /// Holds no instance fields, only the static log tag. Everything the methods need comes from
    /// the singleton services they call, so repeated or concurrent calls share state only through
    /// those singletons.
    /// </summary>
    public class XxControllerCabinetController : AbstractService<XxControllerCabinetController>
    {
        /// <summary>
        /// Category string passed with the DefaultLogger and LogHelper entries written in this
        /// class, so its entries can be filtered as one group.
        /// </summary>
        static String Tag = "XxControllerCabinetController";

        /// <summary>
        /// 获取机柜整体数据信息【查询机柜接收卡和发送卡信息】
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public List<JsonCabinetInfo> GetCabinet(String ip)
        {
            // Null and an empty list mean different things here. Null is returned for an unknown
            // IP or an exception, while an empty list is returned when the device answered with a
            // non-200 status or a reply that ProcessResponse rejects.
            try
            {
      
                // The device record supplies the address, API port and HTTPS flag used below.
                // Without it no URL can be built, so the method stops at once.
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetCabinet failed ip=" + ip + " not esixt");
                    return null;
                }
      
                // Plain GET on the cabinet endpoint, with no body. The scheme, host and port all
                // come from the stored device record, not from the ip argument directly.
                IRestResponse response = CoreHelper.RestHelper.GetContent(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https, "/api/v1/device/cabinet", Method.GET);
                // Only status 200 counts as success. Any other code, such as 404 or 500, is logged
                // and gives an empty list rather than null.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("GetCabinet ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return new List<JsonCabinetInfo>();
                }
        
                String contentGet = response.Content;
                String result = null;
                // A false return from ProcessResponse is treated as a rejected reply. When it
                // returns true, result holds the text that the next line deserializes into the
                // cabinet list.
                if (!CoreHelper.RestHelper.ProcessResponse(contentGet, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "GetCabinet ProcessResponse failed contentGet=" + contentGet);
                    return new List<JsonCabinetInfo>();
                }
        
                // A malformed payload makes JsonUtils.ToObject throw, and that exception goes to
                // the catch below, which returns null.
                return JsonUtils.ToObject<List<JsonCabinetInfo>>(result);
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is written to the log before
                // null is returned.
                DefaultLogger.Instance.Log(Tag, "GetCabinet Exception=" + ex.ToString());
                return null;
            }
      
        }
  
      
        
        
        
        /// <summary>
        /// 获取机柜基本信息
        ///  结果值 null=查询错误
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public  List<JsonCabinetBasicProp> GetCabinetBaseinfo(String ip)
        {
            try
            {
                // Same lookup and request pattern as GetCabinet, but with different return values.
                // Unknown IP, non-200 status and exceptions all give null, and only a
                // ProcessResponse rejection gives an empty list.
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "GetCabinetBaseinfo failed ip=" + ip + " not esixt");
                    return null;
                }
        
                // GET on the cabinet baseinfo endpoint. The reply is expected to deserialize into
                // a list of JsonCabinetBasicProp.
                IRestResponse response = CoreHelper.RestHelper.GetContent(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https, "/api/v1/device/cabinet/baseinfo", Method.GET);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("GetCabinetBaseinfo ProcessResponse failed StatusCode={0}", response.StatusCode));
                    // Unlike GetCabinet, a non-200 status returns null here, so callers must treat
                    // null as any HTTP-level failure.
                    return null;
                }
        
                String contentGet = response.Content;
                String result = null;
                if (!CoreHelper.RestHelper.ProcessResponse(contentGet, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "GetCabinetBaseinfo ProcessResponse failed contentGet=" + contentGet);
                    // An empty list here means the device answered with status 200 but
                    // ProcessResponse refused the content.
                    return new List<JsonCabinetBasicProp>();
                }
        
                return JsonUtils.ToObject<List<JsonCabinetBasicProp>>(result);
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetCabinetBaseinfo Exception=" + ex.ToString());
                return null;
            }

        }
        
        
        
        
        /// <summary>
        /// 修改机柜内指定接收卡Flash数据 PUT
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <param name="bin"></param>
        /// <param name="isRefreshCard"></param>
        /// <returns></returns>
        public bool MxPutCabinetRvCardBinAsync(string ip, List<ulong> idList, string bin, bool isRefreshCard = true)
        {
            // This flag is written by the worker thread and read after Task.WaitAll returns.
            // Waiting on the completed task ensures the value set inside the lambda is seen here.
            bool res = false;

            // Run starts a dedicated background thread, and WaitAll blocks the calling thread
            // until it ends. Despite the Async suffix, the method returns only after the PUT has
            // finished or failed.
            Task.WaitAll(Run(() =>
            {
                try
                {
                    // Every failure branch inside the lambda sets res to false and returns from
                    // the lambda, not from the method. Control then resumes after WaitAll.
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " not exist");
                        res = false;
                        return;
                    }

                    // The controller record comes from EquipmentManagerService and is needed for
                    // its LockState. A missing record stops the operation before any request is
                    // sent.
                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null && deviceInfo != null)
                    {
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        res = false;
                        return;
                    }
            
                    // The id list must pass the Check call on XxControllerInfoManagerService for
                    // this ip. If Check returns false, nothing is written to the device.
                    if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList) && deviceInfo != null)
                    {
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ModelId =" + deviceInfo.ModelId + " idList=" + idList.ToString() + " not exist");
                        res = false;
                        return;
                    }
            
                    if (controllerInfo != null)
                    {
                        // Lock rule shared by the write paths here: a write is refused when Locked
                        // equals 1 and the lock IP is set but does not match any IPv4 address of
                        // this machine. A lock with no IP recorded, or one held by this machine,
                        // does not block the call.
                        if (controllerInfo.LockState.Locked == 1)
                        {
                            if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                            {
                                // GetLocalIpV4List is queried on every call, so a change in this
                                // machine's addresses is picked up without a restart.
                                if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip) && deviceInfo != null)
                                {
                                    DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                    res = false;
                                    return;
                                }
                            }
                        }
                    }
              
                    if (deviceInfo != null)
                    {
                        // Only the base URL is taken from RestHelper. The request itself goes
                        // through HttpRequestAccesser rather than RestSharp.
                        string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                // The JSON body carries three keys: the card ids, the bin string exactly as given,
                // and the refresh flag.
                var body = new Dictionary<string, Object>();
                body["idList"] = idList;
                body["bin"] = bin;
                // The device expects the inverted flag. The default isRefreshCard=true therefore
                // sends notRefreshCard=false, and passing false sends true.
                body["notRefreshCard"] = !isRefreshCard;
                string jsonContent = JsonUtils.ToJson(body);
                //url和json内容
                        HttpResult result = HttpRequestAccesser.HttpRequestNew(baseUrl + "/api/v1/device/cabinet/rvcardbin", jsonContent, "PUT", "application/json", null, 150000, "");
                        // Success is decided by the HttpResult code alone, where 0 means true and
                        // any other value means false. Neither outcome is logged, unlike most
                        // other methods here.
                        if (result.code != 0)
                        {
                            res = false;
                        } else
                        {
                            res = true;
                        }
                    }
                      
                }
                catch (Exception ex)
                {
                    // Exceptions from the lookups, the lock check or the HTTP call are caught
                    // inside the worker, so the task always completes normally and WaitAll never
                    // throws here.
                    DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync Exception =" + ex.ToString());
                    res = false;
                }

            }));
            return res;
        }

        /// <summary>
        /// Uploads receiver-card update bytes for the listed card ids and one module. The target
        /// depends on SelectedEquipmentManager: UServer mode is tested first, then XCenter mode,
        /// and only when neither is set does the direct device path below run.
        /// </summary>
        public bool PutReceiverCardUpdate(string ip, List<ulong> idList,UInt16 moduleID, byte[] fileBytes)
        {
            try
            {
                // If both mode flags were true, the UServer branch would win because it is tested
                // first.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<UServerService>.Instance.PutReceiverCardUpdate(ip, idList, moduleID, fileBytes);
                }
                else if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return NormalSingleton<XCenterService>.Instance.PutReceiverCardUpdate(ip, idList, moduleID, fileBytes);
                }
                // Direct path: the device record, then the controller record, then the id check,
                // then the lock check, each returning false with a log entry on failure.
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate failed ip=" + ip + " not esixt");
                    return false;
                }
                XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate failed ip=" + ip + " ModelId=" + deviceInfo.ModelId + " XxControllerInfo not esixt");
                    return false;
                }
          
                // Ids that fail Check for this ip stop the upload before any bytes are sent.
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate failed idList=" + idList.ToString() + " ModelId=" + deviceInfo.ModelId + " check failed");
                    return false;
                }
            
                // Same lock rule as the other write paths. Another host's lock blocks the upload,
                // while a lock without an IP or held by this machine lets it through.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutReceiverCardUpdate failed ip=" + ip + " ModelId=" + deviceInfo.ModelId + " locked");
                            return false;
                        }
                    }
                }
            
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
      
                // RestSharp's Timeout is in milliseconds, so 600000 gives the upload up to ten
                // minutes.
                var client = new RestClient(baseUrl);
                client.Timeout = 600000;
                // The resource path comes from UrlsConstants.CabinetRxUpdate. RestSharp fills its
                // {id} and {moduleID} placeholders from the URL segments added next.
                var request = new RestRequest(Method.PUT) { Resource = UrlsConstants.CabinetRxUpdate };
                //增加需要上传的可变参数（如id）
        
                string idString = string.Join(",", idList);
                // All ids share one comma-joined URL segment, so a list of 3 and 7 is sent as
                // "3,7". An empty list gives an empty segment.
                request.AddUrlSegment("id", idString);
                // moduleID is passed as a number and turned into text in the URL, so module 2 is
                // sent as "2".
                request.AddUrlSegment("moduleID", moduleID);

                // The whole byte array is the request body under the multipart/form-data content
                // type. No separate form fields or file name are added.
                request.AddParameter("multipart/form-data", fileBytes, ParameterType.RequestBody);
                //执行请求
                IRestResponse response = client.Execute(request);
                // A non-200 status is logged and returns false before the body is examined.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("PutReceiverCardUpdate ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
        
                String contentPost = response.Content;
                String result = null;
                // Even with status 200, the upload counts as successful only if ProcessResponse
                // accepts the reply content.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate ProcessResponse failed ModelId=" + deviceInfo.ModelId + " contentPost=" + contentPost);
                    return false;
                }
        
                // Success is logged with the device's ModelId before true is returned.
                DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate ModelId=" + deviceInfo.ModelId);
                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutCabinetRvUpdate Exception=" + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// 控制机柜亮全黑【28673】【0 恢复 1关闭】
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool MxPostCabinetStateOpWithLock(String ip, int op)
        {
            // Sends a cabinet state operation, with op taken from the caller. In UServer or
            // XCenter mode the call is forwarded to that service instead of going to the device.
            try
            {

                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    // The UServer call receives only the ip, so op is not passed on that route.
                    // The XCenter call below receives both values.
                    return NormalSingleton<UServerService>.Instance.MxPostCabinetStateOp(ip);
                }else if(NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return NormalSingleton<XCenterService>.Instance.MxPostCabinetStateOp(ip,op);
                }
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp failed ip=" + ip + " not esixt");
                    return false;
                }
                // Unlike most methods here, the controller record comes from
                // XxControllerInfoManagerService. It is looked up by the device record's Ip, not
                // by the ip argument.
                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controllerInfo == null)
                {
            DefaultLogger.Instance.Log(Tag, "MxPostCabinetStateOp failed ip="+ip+" ModelId="+deviceInfo.ModelId+" XxControllerInfo not esixt");
                    
            return false;
                }
          
                // LockState is null-checked here, so a controller record without lock data is
                // treated as unlocked and the request proceeds.
                if (controllerInfo.LockState != null && controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "MxPostCabinetStateOp failed ip=" + ip + " ModelId=" + deviceInfo.ModelId + " locked");
                    
                            return false;
                        }
                    }
                }
          
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                var client = new RestClient(baseUrl);
                // The MxSuCabinetStateOp resource is sent as a POST with no body. No Timeout is
                // set, so RestSharp's default applies.
                var request = new RestRequest(Method.POST) { Resource = UrlsConstants.MxSuCabinetStateOp };
                // op fills the {op} placeholder of the resource path. A value of 1 therefore ends
                // up as the text "1" in the URL.
                request.AddUrlSegment("op", op);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("MxPostCabinetStateOp ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
        
                String contentPost = response.Content;
                String result = null;
                // Status 200 alone is not enough: ProcessResponse must also accept the reply
                // before the operation is logged as done.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp ProcessResponse failed ModelId =" + deviceInfo.ModelId + " contentPost=" + contentPost);
                    return false;
                }
        
                // Success is logged with the device's ModelId.
                DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp ModelId =" + deviceInfo.ModelId);

                return true;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp Exception =" + ex.ToString());

                return false;
            }
        }

        
        
        
        /// <summary>
        /// 机柜亮全黑【28673】【0 恢复 1关闭】
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool MxPostCabinetStateOp(String ip,int op = 1)
        {
            try
            {
                // Only UServer mode is forwarded here. In XCenter mode the call falls through to
                // the local device checks below.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<UServerService>.Instance.MxPostCabinetStateOp(ip);
                }
                 
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp failed ip=" + ip + " not esixt");
                    return false;
                }
                // As in MxPostCabinetStateOpWithLock, the controller record is looked up by the
                // device record's Ip through XxControllerInfoManagerService.
                XxControllerInfo controllerInfo = NormalSingleton<XxControllerInfoManagerService>.Instance.GetControllerInfo(deviceInfo.Ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "MxPostCabinetStateOp failed ip="+ip+" ModelId="+deviceInfo.ModelId+" XxControllerInfo not esixt");
                    return false;
                }
          
                // True is returned once the device record exists, the controller record exists and
                // no other host holds the lock. A null LockState counts as unlocked.
                if (controllerInfo.LockState != null && controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "MxPostCabinetStateOp failed ip=" + ip + " ModelId=" + deviceInfo.ModelId + " locked");
                            return false;
                        }
                    }
                }
          
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the lookups gives false after the exception text is logged.
                DefaultLogger.Instance.Log(Tag, "PostCabinetStateOp Exception =" + ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// 校屏模式【28673】
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool PutSolid(String ip, List<ulong> idList)
        {

            // On success the try block falls through to the return true at the end. Every failure
            // returns false from inside the try or the catch.
            try {
                // UServer mode is checked first, then XCenter mode, and each forwards the ip and
                // ids unchanged.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<UServerService>.Instance.PutSolid(ip, idList);
                }
                else if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    return NormalSingleton<XCenterService>.Instance.PutSolid(ip, idList);
                }
          
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid failed ip=" + ip + " not esixt");
                    return false;
                }
                // The controller record comes from EquipmentManagerService by ip and provides the
                // lock state checked below.
                XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid failed ip=" + ip + " XxControllerInfo not esixt");
                    return false;
                }
                // The ids must pass Check for this ip before the solid-mode request is built.
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid failed idList=" + idList.ToString() + " check failed");
                    return false;
                }
          
                // Same lock rule: Locked equal to 1 with a foreign, non-empty lock IP refuses the
                // call.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutSolid failed ip=" + ip + " locked");
                            return false;
                        }
                    }
                }
          
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                var client = new RestClient(baseUrl);
                // PUT to the CabinetSolid resource. The client has no explicit Timeout, so
                // RestSharp's default applies.
                var request = new RestRequest(UrlsConstants.CabinetSolid, Method.PUT);

                // The body holds the ids and a type field that is always 1 on this path.
                Dictionary<String, Object> body = new Dictionary<string, object>();
                body["idList"] = idList;
                body["type"] = 1;
                var jsonContent = JsonUtils.ToJson(body);
                // The JSON string is sent as the raw request body with content type
                // application/json.
                request.AddParameter("application/json", jsonContent, ParameterType.RequestBody);
            
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("PutSolid ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
            
                String contentPost = response.Content;
                String result = null;
                // The reply must pass ProcessResponse as well as return status 200. The content
                // itself is not used further.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "PutSolid ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }
                
            }
            catch(Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutSolid Exception=" + ex.ToString());
                return false;
            }



            // Reached only when every step in the try succeeded.
            return true;
        }
        
        /// <summary>
        /// 重启机柜【28673】
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool PutReboot(String ip, List<ulong> idList)
        {

            try
            {
                // UServer mode forwards the reboot directly, with no local device or lock checks.
                if (NormalSingleton<SelectedEquipmentManager>.Instance.IsUServer)
                {
                    return NormalSingleton<UServerService>.Instance.PutReboot(ip, idList);
                }
                else if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
                {
                    // On the XCenter route an Error-level LogHelper entry is written on every
                    // call, before the call is forwarded.
                    LogHelper.WriteLog(new MsgInfo() { Content="putreboot_IsXCenter",ErrLevel=ErrLevel.Error});
                    return NormalSingleton<XCenterService>.Instance.PutReboot(ip, idList);
                }

                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot failed ip=" + ip + " not esixt");
                    return false;
                }
                // The direct path checks the same things as PutSolid, in the same order: device
                // record, controller record, id Check, then lock.
                XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot failed ip=" + ip + " XxControllerInfo not esixt");
                    return false;
                }
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot failed idList=" + idList.ToString() + " check failed");
                    return false;
                }
                           
                // A reboot is refused when another host holds the lock. A lock with an empty IP
                // does not stop it.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutReboot failed ip=" + ip + " locked");
                            return false;
                        }
                    }
                }
                
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                var client = new RestClient(baseUrl);
                // PUT to the CabinetReboot resource, with the default RestSharp timeout.
                var request = new RestRequest(UrlsConstants.CabinetReboot, Method.PUT);

	            // The body holds only the id list, so a list of 3 and 7 serializes as idList
	            // [3,7].
	            Dictionary<String, Object> body = new Dictionary<string, object>();
                body["idList"] = idList;
                var jsonContent = JsonUtils.ToJson(body);
                request.AddParameter("application/json", jsonContent, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("PutReboot ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
                
                String contentPost = response.Content;
                String result = null;
                // The reply must pass ProcessResponse. A 200 response whose content is rejected
                // still gives false.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "PutReboot ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }

            }
            catch(Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutReboot Exception =" + ex.ToString());
                return false;
            }



            // Reached only when the request was sent and its reply was accepted.
            return true;
        }


        /// <summary>
        /// 设置机柜异常显示状态
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <param name="abnormalMode"></param>
        /// <param name="prestoreImageType"></param>
        /// <returns></returns>
        public bool PutCabinetPreStoreImage(String ip, List<ulong> idList, Int32 abnormalMode, Int32 prestoreImageType)
        {
            // There is no UServer or XCenter routing in this method, so it always goes to the
            // device directly.
            try
            {
                    
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage failed ip=" + ip + " not esixt");
                    return false;
                }
                // The controller record comes from EquipmentManagerService by ip and is needed for
                // the lock check below.
                XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage failed ip=" + ip + " XxControllerInfo not esixt");
                    return false;
                }
          
                // Ids that fail Check for this ip stop the call before anything is sent.
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage failed idList=" + idList.ToString() + " check failed");
                    return false;
                }
          
                // Another host's lock blocks the change. A lock without an IP, or one held by this
                // machine, does not.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage failed ip=" + ip + " locked");
                            return false;
                        }
                    }
                }
          
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                var client = new RestClient(baseUrl);
                // This uses the same CabinetPreStoreImage resource as PostCabinetPreStoreImage.
                // The PUT here sends the mode settings as JSON, while that POST uploads an image
                // file.
                var request = new RestRequest(UrlsConstants.CabinetPreStoreImage, Method.PUT);
                Dictionary<String, Object> body = new Dictionary<string, object>();
                body["idList"] = idList;
                // abnormalMode and prestoreImageType are passed through as given, with no range
                // check in this method.
                body["abnormalMode"] = abnormalMode;
                body["prestoreImageType"] = prestoreImageType;
                var jsonContent = JsonUtils.ToJson(body);
                request.AddParameter("application/json", jsonContent, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    DefaultLogger.Instance.Log(Tag, string.Format("PutCabinetPreStoreImage ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
                
                String contentPost = response.Content;
                String result = null;
                // A status-200 reply is accepted only if ProcessResponse also succeeds.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutCabinetPreStoreImage Exception =" + ex.ToString());

                return false;
            }

            // True only after the device accepted the request. Every failure returns false
            // earlier.
            return true;

        }

        /// <summary>
        /// 机柜显示 【28673】
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="idList"></param>
        /// <param name="zoomType"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool PostCabinetPreStoreImage(String ip, List<ulong> idList,Int32 zoomType,string file)
        {

            // Uploads an image file for the listed cabinets. The method has no UServer or XCenter
            // routing and sends to the device directly.
            try
            {
                XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                if (deviceInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetPreStoreImage failed ip=" + ip + " not esixt");
                    return false;
                }
                // The controller record comes from EquipmentManagerService by ip and supplies the
                // lock state.
                XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                if (controllerInfo == null)
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetPreStoreImage failed ip=" + ip + " XxControllerInfo not esixt");
                    return false;
                }
                
                // The ids must pass Check for this ip before the upload is built.
                if (!NormalSingleton<XxControllerInfoManagerService>.Instance.Check(ip, idList))
                {
                    DefaultLogger.Instance.Log(Tag, "PostCabinetPreStoreImage failed idList=" + idList.ToString() + " check failed");
                    return false;
                }
                
                // Same lock rule as the other write paths.
                if (controllerInfo.LockState.Locked == 1)
                {
                    if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                    {
                        if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                        {
                            DefaultLogger.Instance.Log(Tag, "PostCabinetPreStoreImage failed ip=" + ip + " locked");
                            return false;
                        }
                    }
                }
                
                string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                var client = new RestClient(baseUrl);
                var request = new RestRequest(UrlsConstants.CabinetPreStoreImage, Method.POST);
                // Forces multipart encoding, so the id and zoomType fields and the file below are
                // each sent as separate form parts.
                request.AlwaysMultipartFormData = true;
                // Copies the list, turns each id into text and joins them with commas, so ids 3
                // and 7 become the single field value "3,7".
                var ids = string.Join(",", new List<ulong>(idList).ConvertAll<String>((i) => i.ToString()).ToArray()  );
                request.AddParameter("id",ids );
                // zoomType is sent as a plain form field and is not checked here.
                request.AddParameter("zoomType",  zoomType);
                // file is a path on this machine. RestSharp reads that file to fill the file part,
                // and any error from doing so lands in the catch below.
                request.AddFile("file", file);
                
                // The content type is set explicitly as multipart/form-data, on top of the
                // multipart flag above.
                request.AddHeader("Content-Type","multipart/form-data");
                
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // This method logs through LogHelper with the same Tag, not DefaultLogger.
                    LogHelper.WriteLog(Tag,string.Format("PostCabinetPreStoreImage ProcessResponse failed StatusCode={0}", response.StatusCode));
                    return false;
                }
            
                String contentPost = response.Content;
                String result = null;
                // A status-200 reply still fails if ProcessResponse rejects its content.
                if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                {
                    LogHelper.WriteLog(Tag, "PostCabinetPreStoreImage ProcessResponse failed contentPost=" + contentPost);
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                // LogHelper receives the exception object itself rather than its text.
                LogHelper.WriteLog(Tag,ex);

                return false;
            }

            // Reached only after the upload was accepted by the device.
            return true;

        }
        


        /// <summary>
        /// 同步URL地址方法 同MxPutURLAsync
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="jsonStr"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool SetControlURL(String ip, String jsonStr, string url)
        {
            // Public entry point that only forwards to the private method. jsonStr becomes the raw
            // body of a PUT to url, and url is a path relative to the device's base URL.
            return MxPutURLAsync(ip, jsonStr, url);
        }


        /// <summary>
        /// 同步URL地址方法
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="jsonStr"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool MxPutURLAsync(string ip, string jsonStr, string url)
        {
            // Starts as true, but every path inside the worker sets the flag explicitly before
            // returning.
            var _result = true;
            // XCenter mode is handled before any thread is started and skips the local device and
            // lock checks. UServer mode has no branch here, so it goes to the device directly.
            if (NormalSingleton<SelectedEquipmentManager>.Instance.IsXCenter)
            {
                return MxPutURLAsyncXCenter(ip, jsonStr, url);
            }


            // The body runs on a Run background thread while the caller waits, so the method
            // returns only after the PUT has completed or failed.
            Task.WaitAll(Run(() =>
            {
                try
                {
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        // Log entries on this path use the text MxPutCabinetRvCardBinAsync, so
                        // that is the name to search for in the logs.
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " not exist");
                        _result = false;
                        return;
                    }
                    // There is no id list on this path, so no Check is made. Only the device
                    // record, the controller record and the lock are checked.
                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        _result = false;
                        return;
                    }
                    // Same lock rule: another host's lock stops the PUT, while an unset lock IP
                    // does not.
                    if (controllerInfo.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                        {
                            if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                            {
                                DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                _result = false;
                                return;
                            }
                        }
                    }
                    string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);

                    var client = new RestClient(baseUrl);
                    // url is used unchanged as the resource path under the base URL. No Timeout is
                    // set on the client, so RestSharp's default applies.
                    var request = new RestRequest(url, Method.PUT);
                    // jsonStr is sent exactly as given, as the application/json body, without
                    // being parsed or checked.
                    request.AddParameter("application/json", jsonStr, ParameterType.RequestBody);
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("MxPutCabinetRvCardBinAsync ProcessResponse failed StatusCode={0}", response.StatusCode));
                        _result = false;
                        return;
                    }

                    String contentPost = response.Content;
                    String result = null;
                    // A status-200 reply still sets the result to false if ProcessResponse rejects
                    // it.
                    if (!CoreHelper.RestHelper.ProcessResponse(contentPost, ref result))
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("MxPutCabinetRvCardBinAsync ProcessResponse failed ModelId ={0} contentPost={1}", deviceInfo.ModelId, contentPost));
                        _result = false;
                        return;
                    }

                    DefaultLogger.Instance.Log(Tag, string.Format("MxPutCabinetRvCardBinAsync ModelId ={0}", deviceInfo.ModelId));
                    // Set only after both the status check and the content check have passed.
                    _result = true;
                }
                catch (Exception ex)
                {
                    // Exceptions are caught inside the worker, so the task completes normally and
                    // the caller sees false.
                    DefaultLogger.Instance.Log(Tag, "MxPutCabinetRvCardBinAsync Exception =" + ex.ToString());
                    _result = false;
                }
            }));
            return _result;
        }


        /// <summary>
        /// x中心版本同步URL地址方法
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="jsonStr"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool MxPutURLAsyncXCenter(string ip, string jsonStr, string url)
        {
            // Overwritten by the MxPutData result once the worker has run.
            var _result = true;
            // There is no try/catch here. An exception from MxPutData faults the Run task, and
            // Task.WaitAll rethrows it to the caller wrapped in an AggregateException.
            Task.WaitAll(Run(() =>
            {
                    _result=NormalSingleton<XCenterService>.Instance.MxPutData(ip, jsonStr, url);
            }));
            return _result;
        }


        /// <summary>
        /// 查询Get接口
        /// </summary>
        /// <typeparam name="T">DATA的泛型类型</typeparam>
        /// <param name="ip"></param>
        /// <param name="url"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public T RequestGet<T>(String ip, string url, int timeOut = 10)  where T : class
        {
            // Stays null for an unknown device, a missing controller record, a foreign lock or an
            // exception. Otherwise it takes the envelope's Data.
            T result = null;
            // The work runs through ChipCommon's Net40Helper.Run rather than this class's Run, and
            // Task.WaitAll still blocks until the lambda has finished.
            Task.WaitAll(ChipCommon.Helper.Net40Helper.Run(() =>
            {
                try
                {
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestGet failed ip=" + ip + " not exist");
                        return;
                    }
                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestGet failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        return;
                    }
                    // Reads are also subject to the lock rule: a controller locked by another host
                    // returns null without any request being sent.
                    if (controllerInfo.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                        {
                            if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                            {
                                DefaultLogger.Instance.Log(Tag, "RequestGet failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                return;
                            }
                        }
                    }
                    string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                    // timeOut is in seconds, and Request turns it into milliseconds. Request
                    // returns null when the status is not 200.
                    string response = Request(baseUrl, url, Method.GET, null, timeOut);
                    DefaultLogger.Instance.Log(Tag, "RequestGet response =" + response);
                    // The reply is an XServerResponse envelope whose Data has type T. An empty or
                    // missing reply can deserialize to null, which is why the ?. operator is used
                    // below.
                    XServerResponse<T> sr = JsonConvert.DeserializeObject<XServerResponse<T>>(response);
                    // A null envelope makes sr?.Code null, which is not equal to 0, so that case
                    // is logged as a failure as well.
                    if (sr?.Code != 0)
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("RequestGet ProcessResponse failed ModelId ={0} GetUrl:{1}{2}", deviceInfo.ModelId, baseUrl, url));
                    }
                    // Data is returned even when Code is not 0. Only the log entry records the
                    // failure.
                    result = sr?.Data;
                }
                catch (Exception ex)
                {
                    DefaultLogger.Instance.Log(Tag, "RequestGet Exception =" + ex.ToString());
                }
            }));
            return result;
        }

        /// <summary>
        /// 修改数据Put接口
        /// </summary>
        /// <typeparam name="T">DATA的泛型类型</typeparam>
        /// <param name="ip"></param>
        /// <param name="url"></param>
        /// <param name="content">内容为JSON</param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public T RequestPut<T>(String ip, string url,string content, int timeOut = 10) where T : class
        {
            // Like RequestGet, but it sends content as the PUT body. It returns the envelope's
            // Data, or null on any failure before the reply is parsed.
            T result = null;
            Task.WaitAll(ChipCommon.Helper.Net40Helper.Run(() =>
            {
                try
                {
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestPut failed ip=" + ip + " not exist");
                        return;
                    }
                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestPut failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        return;
                    }
                    // A PUT is refused when another host holds the lock. A lock without an IP, or
                    // one held by this machine, lets it through.
                    if (controllerInfo.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                        {
                            if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                            {
                                DefaultLogger.Instance.Log(Tag, "RequestPut failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                return;
                            }
                        }
                    }
                    string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                    // content must already be JSON text. Request attaches it only when it is not
                    // empty, so an empty string sends no body.
                    string response = Request(baseUrl, url, Method.PUT, content, timeOut);
                    DefaultLogger.Instance.Log(Tag, "RequestPut response =" + response);
                    // The response text is deserialized with Newtonsoft directly into the envelope
                    // type.
                    XServerResponse<T> sr = JsonConvert.DeserializeObject<XServerResponse<T>>(response);
                    if (sr?.Code != 0)
                    {
                        // The failure log includes the full URL and the request body, so large
                        // bodies make long log lines.
                        DefaultLogger.Instance.Log(Tag, string.Format("RequestPut ProcessResponse failed ModelId ={0} ", deviceInfo.ModelId)+ "PutUrl:" + baseUrl + url + "RequestContent:" + content);
                    }
                    // As in RequestGet, Data is passed back whatever the value of Code.
                    result = sr?.Data;
                }
                catch(Exception ex)
                {
                    DefaultLogger.Instance.Log(Tag, "RequestPut Exception =" + ex.ToString());
                }
            }));
            return result;
        }

        /// <summary>
        /// 新增Post接口
        /// </summary>
        /// <typeparam name="T">DATA的泛型类型</typeparam>
        /// <param name="ip"></param>
        /// <param name="url"></param>
        /// <param name="content">内容为JSON</param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public bool RequestPost<T>(String ip, string url, string content, int timeOut = 10) where T : class
        {
            T result = null;
            // The method's only output. The Data value in result is computed but not returned.
            bool posted = false;
            Task.WaitAll(ChipCommon.Helper.Net40Helper.Run(() =>
            {
                try
                {
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestPost failed ip=" + ip + " not exist");
                        return;
                    }
                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestPost failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        return;
                    }
                    // Posts are refused when another host holds the lock.
                    if (controllerInfo.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                        {
                            if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                            {
                                DefaultLogger.Instance.Log(Tag, "RequestPost failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                return;
                            }
                        }
                    }
                    string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);
                    // content is sent as the POST body when it is not empty. The timeout is
                    // timeOut seconds.
                    string response = Request(baseUrl, url, Method.POST, content, timeOut);
                    DefaultLogger.Instance.Log(Tag, "RequestPost response =" + response);
                    XServerResponse<T> sr = JsonConvert.DeserializeObject<XServerResponse<T>>(response);
                    if (sr?.Code != 0)
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("RequestPost ProcessResponse failed ModelId ={0} ", deviceInfo.ModelId) + "PostUrl:" + baseUrl + url + "RequestContent:" + content);
                    }
                    result = sr?.Data;
                    // True only when an envelope was parsed and its Code is 0. A null envelope
                    // compares null == 0, which is false.
                    posted = sr?.Code == 0;
                }
                catch (Exception ex)
                {
                    DefaultLogger.Instance.Log(Tag, "RequestPost Exception =" + ex.ToString());
                }
            }));
            // False for every failure, including an unknown device, a lock, a non-200 status and
            // an exception.
            return posted;
        }


        /// <summary>
        /// 删除Delete接口
        /// </summary>
        /// <typeparam name="T">DATA的泛型类型</typeparam>
        /// <param name="ip"></param>
        /// <param name="url"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public T RequestDelete<T>(String ip, string url, int timeOut = 10) where T : class
        {
            // Stays null unless the reply was deserialized into an envelope. The envelope's Data
            // is then taken whatever its Code.
            T result = null ;
            Task.WaitAll(ChipCommon.Helper.Net40Helper.Run(() =>
            {
                try
                {
                    XxDeviceInfo deviceInfo = NormalSingleton<XxDeviceInfoManagerService>.Instance.GetDeviceInfo(ip);
                    if (deviceInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestDelete failed ip=" + ip + " not exist");
                        return;
                    }

                    XxControllerInfo controllerInfo = NormalSingleton<EquipmentManagerService>.Instance.GetControllerInfo(ip);
                    if (controllerInfo == null)
                    {
                        DefaultLogger.Instance.Log(Tag, "RequestDelete failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " XxControllerInfo not exist");
                        return;
                    }


                    // Deletes follow the same lock rule as the other requests.
                    if (controllerInfo.LockState.Locked == 1)
                    {
                        if (!string.IsNullOrEmpty(controllerInfo.LockState.Ip))
                        {
                            if (!NetWorkOperUtils.GetLocalIpV4List().Contains(controllerInfo.LockState.Ip))
                            {
                                DefaultLogger.Instance.Log(Tag, "RequestDelete failed ip=" + ip + " ModelId =" + deviceInfo.ModelId + " locked");
                                return;
                            }
                        }
                    }


                    string baseUrl = CoreHelper.RestHelper.GetBaseUrl(deviceInfo.Ip, deviceInfo.ApiPort, deviceInfo.Https);

                    // No body is sent, because null content is skipped inside Request.
                    string response = Request(baseUrl, url, Method.DELETE, null, timeOut);
                    DefaultLogger.Instance.Log(Tag, "RequestDelete response =" + response);
                    XServerResponse<T> sr = JsonConvert.DeserializeObject<XServerResponse<T>>(response);
                    // A non-zero or missing Code is logged with the full delete URL.
                    if (sr?.Code != 0)
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("RequestDelete ProcessResponse failed ModelId ={0} ", deviceInfo.ModelId) + "DeleteUrl:" + baseUrl + url);
                    }

                    result = sr?.Data;

                }
                catch (Exception ex)
                {
                    DefaultLogger.Instance.Log(Tag, "RequestDelete Exception =" + ex.ToString());
                }
            }));
            return result;
        }

        /// <summary>
        /// Shared by the four generic Request methods. It sends one synchronous RestSharp call and
        /// returns the raw body text, or null when the status is not 200.
        /// </summary>
        public string Request(String baseUrl,string path, Method method,String content,int timeOut = 10)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(path, method);
            // A body is added only for non-empty content, so the GET and DELETE calls, which pass
            // null, send none.
            if (!string.IsNullOrEmpty(content))
            {
                 request.AddParameter("application/json", content, ParameterType.RequestBody);
            }

            // RestSharp's Timeout is in milliseconds, so the default of 10 seconds becomes 10000
            // ms and 30 becomes 30000 ms.
            client.Timeout = timeOut*1000;
            IRestResponse response = client.Execute(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // The log text reads RequestGet whichever HTTP method was used.
                DefaultLogger.Instance.Log(Tag, string.Format("RequestGet ProcessResponse failed StatusCode={0}", response.StatusCode));
                return null;
            }
            // The body is returned unparsed, and callers deserialize it into their own envelope
            // type.
            return response.Content;

        }

        /// <summary>
        /// Runs action on a new dedicated thread rather than the thread pool, and exposes the
        /// thread's end as a Task that callers can wait on.
        /// </summary>
        public static Task Run(Action action)
        {
            // The TaskCompletionSource ties the thread to the returned Task. SetResult marks
            // normal completion, and SetException records a thrown exception for Task.WaitAll to
            // rethrow inside an AggregateException.
            var tcs = new TaskCompletionSource<object>();
            // Marking the thread as background lets the process exit without waiting for it to
            // finish.
            new Thread(() =>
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
            }) { IsBackground = true }.Start();
            // The task is returned at once. The callers here block on it with Task.WaitAll, so
            // each call occupies both the calling thread and the new thread until the action ends.
            return tcs.Task;
        }
    }
}
