/*
 * Wraps the HTTP interface of UServer-managed controllers. Discovery fetches the device list, logs
 * in to each controller to get a token, and stores it on the ControllerUServer object; every later
 * request reads that token to authorize itself. Detail, sub-card and cabinet queries turn JSON
 * replies into ControllerDetailInfo, ChildCardInfo and cabinet lists, and GetCards writes its
 * results straight into a passed XxControllerInfo, capped by the count EquipmentAuthorizingService
 * reports. The write operations (bin data, solidify, reboot, firmware upgrade, self-test transfer,
 * dynamic booster, frame rate, refresh, gamma) each build a JSON or form body and report success
 * as a bool. Most methods catch every exception, log it under Tag, and return null, an empty
 * string or false instead of throwing.
 */
using CoreHelper;
using Common.Log;
using Frame.Utilities.Helper;
using HttpClient;
using Nova.SampleFrameWork.Log;
using RestSharp;
using RestSharp.Extensions;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.UServer;
using Singleton;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace SI.ControllerNetworkLayer.UServer
{
    /// <summary>
    /// Apart from the static Tag it keeps no fields, so per-controller state lives in the
    /// ControllerUServer objects passed in and in the services it calls. Every endpoint except the
    /// device list builds its base URL from the controller's ip and the port of its first protocol
    /// entry whose linkType is http.
    /// </summary>
    public class UServerAPI : AbstractService<UServerAPI>
    {
        /// <summary>
        /// Source tag passed with every log entry written by this class.
        /// </summary>
        private static string Tag = nameof(UServerAPI);

        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <returns></returns>
        public List<ControllerUServer> GetControllerList()
        {
            // The reply's data is expected to be an object with a single key whose value is the
            // controller array, so GetJsonObjVal unwraps it before deserializing. A failed request
            // and an empty list both return null, so callers can't tell "no controllers" from
            // "request failed" by the result alone.
            try
            {

                string ipAndPort = UrlsConstantsUSserver.DeviceList;
                var httpResult = HttpRequestAccesser.HttpRequestNew(ipAndPort, "", "GET");
                // With a null reply the null-conditional yields null, and null != 0 is true, so a
                // missing reply returns null just as a non-zero code does.
                if (httpResult?.code!=0)
                {
                    return null;
                }
                List<ControllerUServer> ControllerUServers = JsonUtils.ToObject<List<ControllerUServer>>(GetJsonObjVal(httpResult.data.ToString()));
                if (ControllerUServers == null || ControllerUServers.Count == 0)
                {
                    return null;
                }
                // Logs in to each controller in turn. GetToken catches its own errors, so one
                // failing controller doesn't stop the loop; its Token is left null, and the detail
                // and cabinet queries then stop at their blank-token check.
                foreach (var controllerUServer in ControllerUServers)
                {
                    controllerUServer.Token = GetToken(controllerUServer);
                }
                return ControllerUServers;
            }
            catch (Exception ex)
            {         
                DefaultLogger.Instance.Log(Tag, "设备发现UServer,控制器列表" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取token
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public string GetToken(ControllerUServer deviceInfo)
        {
            // Posts the four login fields as JSON to the controller's login endpoint. If no
            // protocol has linkType http, FirstOrDefault yields null, reading port throws, and the
            // catch returns null.
            try
            {
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                //账号,密码
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["username"] = "admin";
                param["password"] = "PASSWORD_PLACEHOLDER";
                param["captcha"] = "captcha";
                param["captchaId"] = "captchaId";

                var res = JsonUtils.ToJson(param);
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase + "/unico/v1/system/auth/login", res, "POST");
                if (httpResult == null || httpResult.code != 0)
                {
                    return null;
                }
                // The token is the single value inside the reply's data object, returned exactly
                // as sent. Later calls pass it unchanged, either as the token argument or as the
                // Authorization header.
                return GetJsonObjVal(httpResult.data.ToString());

            }
            catch (Exception ex)
            {        
                DefaultLogger.Instance.Log(Tag, "GetToken" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取设备详细信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public ControllerDetailInfo GetDetail(ControllerUServer deviceInfo)
        {
            try
            {
                // Needs a token from GetToken first; a blank one is logged and returns null
                // without sending any request.
                if (string.IsNullOrWhiteSpace(deviceInfo.Token))
                {
                    DefaultLogger.Instance.Log(Tag, "token为空");
                    return null;
                }
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                // nodeId=1 is fixed in the query, so only node 1's detail is read.
                UrlBase = UrlBase + "/unico/v1/node/detail?nodeId=1";
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, "", "GET", token: deviceInfo.Token);
                if (httpResult == null || httpResult.code != 0)
                {
                    return null;
                }
            
                ControllerDetailInfo controllerDetailInfo = new ControllerDetailInfo();
                // data is deserialized directly here, unlike the list and token replies, which are
                // unwrapped by GetJsonObjVal first.
                ControllerInfo controllerInfo = JsonUtils.ToObject<ControllerInfo>(httpResult.data.ToString());
                controllerDetailInfo.CustomName = controllerInfo.general.name;
                controllerDetailInfo.ModelID = (ushort)controllerInfo.modelId;
                controllerDetailInfo.Sn = controllerInfo.sn;
                controllerDetailInfo.HwVersion = controllerInfo.version;
                controllerDetailInfo.Capability = new DeviceCapability();
                // The server's deviceType is shifted down by one, so a reply of 2 is stored as 1.
                controllerDetailInfo.Capability.DeviceType = controllerInfo.deviceType - 1;
                // Makes a second request for the sub-cards. If that request fails, CardsInfo is
                // null but the detail is still returned.
                controllerDetailInfo.CardsInfo = GetCardsInfo(deviceInfo);
                return controllerDetailInfo;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "设备发现UServer,GetDetail" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取子卡信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public List<ChildCardInfo> GetCardsInfo(ControllerUServer deviceInfo)
        {
            // The token check sits outside the try, so it runs before any request. A null
            // deviceInfo throws here to the caller instead of being logged.
            if (string.IsNullOrWhiteSpace(deviceInfo.Token))
            {
                DefaultLogger.Instance.Log(Tag, "token为空");
                return null;
            }

            try
            {
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                UrlBase = UrlBase + "/unico/v1/node/subcards?nodeId=1";
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, "", "GET", token: deviceInfo.Token);
                if (httpResult == null || httpResult.code != 0)
                {
                    return null;
                }
                // A reply whose subcards array is null makes the foreach throw, and the catch
                // returns null. An empty array gives an empty list. Only the model id and slot id
                // are copied from each sub-card.
                SubCards subCards = JsonUtils.ToObject<SubCards>(httpResult.data.ToString());
                if (subCards != null)
                {
                    List<ChildCardInfo> childCardInfos = new List<ChildCardInfo>();
                    foreach (var subcard in subCards.subcards)
                    {
                        ChildCardInfo childCardInfo = new ChildCardInfo();
                        childCardInfo.ModelId = subcard.modelId;
                        childCardInfo.SlotId = subcard.slotId;
                        childCardInfos.Add(childCardInfo);
                    }
                    return childCardInfos;
                }

            }
            catch (Exception ex)
            {         
                DefaultLogger.Instance.Log(Tag, "设备发现UServer,GetCardsInfo" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取插卡信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public void GetCards(ControllerUServer deviceInfo, XxControllerInfo controllerInfo)
        {
            try
            {
                // Results go into controllerInfo rather than a return value. The four list
                // properties are assigned only at the very end, so any early return or exception
                // leaves whatever controllerInfo already held.
                if (string.IsNullOrWhiteSpace(deviceInfo.Token))
                {
                    DefaultLogger.Instance.Log(Tag, "token为空");
                    return;
                }

                // Collects every cabinet's basic properties before the authorized limit is
                // applied.
                List<JsonCabinetBasicProp> cabinetBaseinfoListAll = new List<JsonCabinetBasicProp>();
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                UrlBase = UrlBase + "/unico/v1/cabinet/info-v2";
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, "", "GET", token: deviceInfo.Token);
                if (httpResult == null || httpResult.code != 0)
                {
                    return;
                }
              
                List<JsonCabinetBasicProp> cabinetBaseinfoList = new List<JsonCabinetBasicProp>();
                List<JsonCabinetInfo> cabinetInfoList = new List<JsonCabinetInfo>();
                // Each reply entry feeds two records built side by side: basic properties, and
                // placement (slot, connector, index). ulong.Parse throws on a non-numeric
                // cabinetID, which aborts the whole query through the catch.
                List<CardInfoUserver> cabinetBaseinfolst = JsonUtils.ToObject<List<CardInfoUserver>>(httpResult.data.ToString());
                foreach (var card in cabinetBaseinfolst)
                {
                    JsonCabinetBasicProp cabinetBasicProp = new JsonCabinetBasicProp();
                    cabinetBasicProp.Id = ulong.Parse(card.cabinetID);
                    cabinetBasicProp.MacAddr = card.cabinetBaseInfo.macAddr;
                    cabinetBasicProp.ModelId = (ushort)card.cabinetBaseInfo.modelId;
                    cabinetBasicProp.UserVer = card.cabinetBaseInfo.workVer;
                    cabinetBaseinfoListAll.Add(cabinetBasicProp);

                    JsonCabinetInfo cabinetInfo = new JsonCabinetInfo();
                    cabinetInfo.OutputCardID = card.cabinetIdObj.slotId;
                    cabinetInfo.RvCardName = card.cabinetBaseInfo.modelName;
                    cabinetInfo.OutputId = (short)card.cabinetIdObj.connectorId;
                    cabinetInfo.Index = (uint)card.cabinetIndex;
                    cabinetInfo.ID = ulong.Parse(card.cabinetID);
                    cabinetInfo.CabType = card.cabinetBaseInfo.cabType;
                    cabinetInfo.Manufacture = card.cabinetPhysicalInfo.manuFacture;
                    cabinetInfoList.Add(cabinetInfo);
                }
                // With no cabinets the method returns early and leaves controllerInfo unchanged.
                if (cabinetBaseinfoListAll.Count == 0)
                {
                    return;
                }
                // Sorting by ID before truncation decides which cabinets survive the limit. With
                // IDs 30, 10, 20 and a limit of 2, cabinets 10 and 20 are kept.
                cabinetBaseinfoListAll.Sort((basicProp1, basicProp2) => { return basicProp1.Id.CompareTo(basicProp2.Id); });
                List<JsonCabinetBasicProp> cabinetBaseinfoListNew = new List<JsonCabinetBasicProp>();
                // A result of -1 keeps every cabinet, and the New and All properties then point at
                // the same list object. Otherwise at most that many entries are copied: 10
                // cabinets with a limit of 4 keep the 4 lowest IDs. A limit of 0, or any negative
                // value other than -1, keeps none because the loop doesn't run.
                if (EquipmentAuthorizingService.Instance.Authorizing() == -1)
                {
                    cabinetBaseinfoListNew = cabinetBaseinfoListAll;
                }
                else
                {
                    int size = cabinetBaseinfoListAll.Count;
                    if (size > EquipmentAuthorizingService.Instance.Authorizing())
                    {
                        size = EquipmentAuthorizingService.Instance.Authorizing();
                    }
                    for (int i = 0; i < size; i++)
                    {
                        cabinetBaseinfoListNew.Add(cabinetBaseinfoListAll[i]);
                    }
                }

                // The placement list is sorted and capped the same way, so both capped lists cover
                // the same cabinet IDs.
                cabinetInfoList.Sort((cabinetInfo1, cabinetInfo2) => { return cabinetInfo1.ID.CompareTo(cabinetInfo2.ID); });
                List<JsonCabinetInfo> cabinetInfoListNew = new List<JsonCabinetInfo>();
                if (EquipmentAuthorizingService.Instance.Authorizing() == -1)
                {
                    cabinetInfoListNew = cabinetInfoList;
                }
                else
                {
                    int size = cabinetInfoList.Count;
                    if (size > EquipmentAuthorizingService.Instance.Authorizing())
                    {
                        size = EquipmentAuthorizingService.Instance.Authorizing();
                    }
                    for (int i = 0; i < size; i++)
                    {
                        cabinetInfoListNew.Add(cabinetInfoList[i]);
                    }
                }
                // Capped lists go to the plain properties and the full sorted lists to the ...All
                // properties.
                controllerInfo.CabinetBaseinfoList = cabinetBaseinfoListNew;
                controllerInfo.CabinetBaseinfoListAll = cabinetBaseinfoListAll;
                controllerInfo.CabinetInfoList = cabinetInfoListNew;
                controllerInfo.CabinetInfoListAll = cabinetInfoList;
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "设备发现UServer,GetDetail" + ex.ToString());
            }
        }

        /// <summary>
        /// 下发数据
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="idList"></param>
        /// <param name="bin"></param>
        /// <returns></returns>
        public bool MxPutBinAsyncUServer(ControllerUServer deviceInfo, List<UInt64> idList, String bin, bool isRefreshCard = true)
        {
            // A null deviceInfo skips the request and returns false.
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);
                    UrlBase = UrlBase + "/unico/v1/cabinet/bin";
                    Dictionary<string, object> param = new Dictionary<string, object>();

                    List<string> list = new List<string>();
                    // IDs are sent as decimal strings, so [5, 12] becomes ["5","12"]. A null
                    // idList throws, and the catch turns it into false.
                    idList.ForEach(id =>
                    {
                        list.Add(id.ToString());
                    });
                    param["cabinetIDs"] = list.ToArray();
                    param["binData"] = bin;
                    // The flag is inverted on the wire: isRefreshCard true sends notRefreshCard 0,
                    // and false sends 1.
                    param["notRefreshCard"] = isRefreshCard ? 0 : 1;
                    var res = JsonUtils.ToJson(param);
                    // Success is decided only by the reply's code being 0.
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 150000, token: deviceInfo.Token);
                    if (httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPutBinAsyncUServer Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        ///固化数据
        /// </summary>
        public bool MxPutSolidUServer(ControllerUServer deviceInfo, List<UInt64> idList)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);
                    // Same body shape as the bin request but without binData or the refresh flag.
                    // It also uses a shorter timeout (25000 against 150000).
                    UrlBase = UrlBase + "/unico/v1/cabinet/solid";


                    Dictionary<string, object> param = new Dictionary<string, object>();

                    List<string> list = new List<string>();
                    idList.ForEach(id =>
                    {
                        list.Add(id.ToString());
                    });
                    param["cabinetIDs"] = list.ToArray();
                    var res = JsonUtils.ToJson(param);
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 25000, token: deviceInfo.Token);
                    if (httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPutSolidUServer Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        /// 重启
        /// </summary>
        public bool MxPutRestartUServer(ControllerUServer deviceInfo, List<UInt64> idList)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);
                    // Identical to the solidify request apart from the path and the 150000
                    // timeout.
                    UrlBase = UrlBase + "/unico/v1/cabinet/reboot";


                    Dictionary<string, object> param = new Dictionary<string, object>();

                    List<string> list = new List<string>();
                    idList.ForEach(id =>
                    {
                        list.Add(id.ToString());
                    });
                    param["cabinetIDs"] = list.ToArray();
                    var res = JsonUtils.ToJson(param);
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 150000, token: deviceInfo.Token);
                    if (httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPutRestartUServer Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        /// Uploads a firmware file with RestSharp instead of HttpRequestAccesser. It then blocks in
        /// GetStatesProgress until the upgrade finishes, fails or runs out of time, so one call can
        /// take several minutes.
        /// </summary>
        public bool PutReceiverCardUpdateUserver(ControllerUServer deviceInfo, List<UInt64> idList, UInt16 moduleID, byte[] fileBytes)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                    RestClient client = new RestClient(UrlBase);
                    // RestSharp's Timeout is in milliseconds, so the upload itself may take up to
                    // ten minutes.
                    client.Timeout = 600000;

                    RestRequest request = new RestRequest("/unico/v1/cabinet/upgrade", Method.PUT);
                    // IDs are joined with commas, so [5, 12] becomes "5,12". The other cabinet
                    // calls send JSON string arrays instead.
                    string cabinetIds = string.Join<UInt64>(",", idList);
                    //添加Head内容
                    request.AddHeader("Authorization", deviceInfo.Token);
                    //添加Body内容
                    request.AddParameter("cabinetIds", cabinetIds);
                    request.AddParameter("moduleID", moduleID);
                    // Adding a file makes RestSharp send the parameters and file as multipart form
                    // data, with the file part named fileData. The token goes into the
                    // Authorization header as is, with no scheme prefix.
                    request.AddFile("fileData", fileBytes, "fileBytes");

                    // Transport success needs HTTP 200, and the body's code field must then equal
                    // "0".
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        DefaultLogger.Instance.Log(Tag, string.Format("PutReceiverCardUpdate ProcessResponse failed StatusCode={0}", response.StatusCode));
                        return false;
                    }

                    string res = response.Content;
                    Dictionary<string, object> responseBackBase = JsonUtils.ToObject<Dictionary<string, object>>(res);
                    // A body without a code key makes the dictionary indexer throw, and the catch
                    // returns false. Progress polling starts only after the server accepts the
                    // upload.
                    if (responseBackBase != null && responseBackBase["code"].ToString() == "0")
                    {
                         return GetStatesProgress(deviceInfo);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "PutReceiverCardUpdateUserver Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        /// Polls the progress endpoint every 3 seconds for up to 300 seconds. It returns true only
        /// once every reported entry has status 3. A failed or empty reply, or running out of time,
        /// returns false at once. It has no catch of its own, so exceptions reach the caller.
        /// </summary>
        public bool GetStatesProgress(ControllerUServer deviceInfo)
        {
            //根据设备地址和端口生产查询地址ip:port
            string UrlBase2 = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);
            UrlBase2 = UrlBase2 + "/unico/v1/cabinet/states-progress";

            DateTime dtStart = DateTime.Now;

            while (true)
            {
                DateTime dtEnd = DateTime.Now;
                // Elapsed time is checked before each request, so a last poll can start just under
                // 300 s. Polls start at about 0, 3, 6 ... s, plus the time each request takes.
                double dif = (dtEnd - dtStart).TotalSeconds;

                //超时5分钟
                if (dif >= 300)
                {
                    return false;
                }

                // Each poll uses a 500 timeout, far shorter than the other calls in this class.
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase2, "", "GET", timeout: 500, token: deviceInfo.Token);

                if (httpResult == null || httpResult.code != 0)
                {
                    return false;
                }

                List<UpdateState> updateStates = JsonUtils.ToObject<List<UpdateState>>(httpResult.data.ToString());
                if (updateStates != null && updateStates.Count > 0)
                {
                    // Any entry with a status other than 3 keeps the loop going: statuses [3, 3,
                    // 1] sleep and poll again, while [3, 3] return true.
                    if (!updateStates.Exists(r => r.status != 3))
                    {
                        //以下表示升级成功，部分成功也算成功，规则由UServer定
                        return true;
                    }
                }
                else
                {
                    return false;
                }
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// 自检项写
        /// </summary>
        public bool WriteDataUserver(ControllerUServer deviceInfo, SelfTestWriteUServer requestV1,int clientTimeout = 30000)
        {
            // The request object is serialized as the whole JSON body, and success means a
            // non-null reply with code 0. The default timeout of 30000 is lower than the read's
            // 150000.
            try
            {
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                UrlBase = UrlBase + "/unico/v1/cabinet/write-data-transfer";

                var res = JsonUtils.ToJson(requestV1);
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: clientTimeout, token: deviceInfo.Token);
                if (httpResult == null || httpResult.code != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The request's ToString is added to the log so the failing item can be
                // identified.
                DefaultLogger.Instance.Log(Tag, "WriteDataUserver Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());
                return false;
            }
        }

        /// <summary>
        /// 自检项读
        /// </summary>
        public string GetDataUserver(ControllerUServer deviceInfo, SelfTestReadUServer requestV1, int clientTimeout = 150000)
        {
            // Reads are also sent as PUT with a JSON body. A failed request yields an empty string
            // rather than null. A successful reply is unwrapped by GetJsonObjVal, which can still
            // return null when data is an empty object.
            try
            {
                //根据设备地址和端口生产查询地址ip:port
                string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                UrlBase = UrlBase + "/unico/v1/cabinet/read-data-transfer";

                var res = JsonUtils.ToJson(requestV1);
                var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: clientTimeout, token: deviceInfo.Token);
                if (httpResult == null || httpResult.code != 0)
                {
                    return "";
                }
                return GetJsonObjVal(httpResult.data.ToString());
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "GetDataUserver Exception=" + ex.ToString() + " requestV1=" + requestV1.ToString());
                return "";
            }
        }

        /// <summary>
        /// 动态扩帧点控制
        /// </summary>
        public bool DynamicBoosterUserver(ControllerUServer deviceInfo, bool enable, int level)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                    // The body is a one-element JSON array. enable becomes 1 or 0, level is passed
                    // through, and screenID is always the fixed value 0xffff.
                    UrlBase = UrlBase + "/unico/v1/screen/dynamic-booster";

                    DynamicBoosterConfig dynamicBoosterConfig = new DynamicBoosterConfig();
                    dynamicBoosterConfig.screenID = 0xffff;
                    dynamicBoosterConfig.enable = enable ? 1 : 0;
                    dynamicBoosterConfig.level = level;
                    var res = JsonUtils.ToJson(new List<DynamicBoosterConfig> { dynamicBoosterConfig });
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 150000, token: deviceInfo.Token);
                    if (httpResult == null || httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "DynamicBoosterUserver Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        ///设置刷新率
        /// </summary>
        public bool MxPUTSetFrame(ControllerUServer deviceInfo, float val)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                    // The frame rate is sent inside a one-element array with syncLockType fixed at
                    // 3 and ledScreenID at 0xffff. Only val comes from the caller.
                    UrlBase = UrlBase + "/unico/v1/ledscreen/sync-lock";

                    GenlockConfig glFrameRatePara = new GenlockConfig();
                    glFrameRatePara.frameRate = val;
                    glFrameRatePara.syncLockType = 3;
                    glFrameRatePara.ledScreenID = 0xffff;
                    var res = JsonUtils.ToJson(new List<GenlockConfig> { glFrameRatePara });
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 150000,token:deviceInfo.Token);
                    if (httpResult == null || httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPUTSyncLockUserver Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        /// 刷新级联信息
        /// </summary>
        public bool MxPUTRefreshUserver(ControllerUServer deviceInfo)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);
                    UrlBase = UrlBase + "/unico/v1/cabinet/refresh";

                    // Slot ids come from the cached controller info looked up by IP, not from a
                    // new query. With no cached entry the method returns false without sending a
                    // request.
                    XxControllerInfo xxControllerInfo = XxControllerInfoManagerService.Instance.GetControllerInfo(deviceInfo.ip);
                    if (xxControllerInfo == null)
                    {
                        return false;
                    }

                    Dictionary<string,object> param= new Dictionary<string, object>();
                    List<int> slotIds = new List<int>();
                    // Cards in slots 1 and 3 produce {"slotIds":[1,3]}. A null CardsInfo throws,
                    // and the catch turns it into false.
                    xxControllerInfo.ControllerInfo.CardsInfo.ForEach(card => { slotIds.Add(card.SlotId); });
                    param["slotIds"] = slotIds;
                    string json = JsonUtils.ToJson(param);
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, json, "PUT", timeout: 150000,token:deviceInfo.Token);
                    if (httpResult == null || httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPUTRefreshUserver Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }

        /// <summary>
        ///设置Gamma值
        /// </summary>
        public bool MxPUTGammaUserver(ControllerUServer deviceInfo, float gammaValue)
        {
            bool isSucceed = false;
            try
            {
                if (deviceInfo != null)
                {
                    //根据设备地址和端口生产查询地址ip:port
                    string UrlBase = RestHelper.GetBaseUrl(deviceInfo.ip, deviceInfo.protocols.FirstOrDefault(r => r.linkType == "http").port);

                    UrlBase = UrlBase + "/unico/v1/ledscreen/gamma";

                    Dictionary<string, object> param = new Dictionary<string, object>();

                    // The body is a single JSON object holding only gammaValue, with no screen or
                    // slot selection.
                    param["gammaValue"] = gammaValue;
                    string res = JsonUtils.ToJson(param);
                    var httpResult = HttpRequestAccesser.HttpRequestNew(UrlBase, res, "PUT", timeout: 150000,token:deviceInfo.Token);
                    if (httpResult.code != 0)
                    {
                        isSucceed = false;
                    }
                    else
                    {
                        isSucceed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DefaultLogger.Instance.Log(Tag, "MxPUTGammaUserver Exception =" + ex.Message);
                isSucceed = false;
            }
            return isSucceed;
        }
        /// <summary>
        /// Unwraps a JSON object that holds exactly one key and returns that key's value as a
        /// string. A null or empty dictionary gives null. With two or more keys SingleOrDefault
        /// throws InvalidOperationException, which each caller in this class catches, and a null
        /// value makes ToString throw.
        /// </summary>
        public string GetJsonObjVal(string val)
        {
            Dictionary<string, object> responseBackBase = JsonUtils.ToObject<Dictionary<string, object>>(val);
            if (responseBackBase == null || responseBackBase.Count == 0)
            {
                return null;
            }
            return responseBackBase.SingleOrDefault().Value.ToString();
        }
    }
}
