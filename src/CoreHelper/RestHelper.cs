/*
 * Builds controller and X-Center URLs, sends bodiless requests with RestSharp, and unpacks the
 * {"code","data"} reply envelope. A new RestClient is made for each request.
 */
using System;
using Newtonsoft.Json.Linq;
using Nova.SampleFrameWork.Log;
using RestSharp;
using SI.ControllerNetworkLayer.XCenter;

namespace CoreHelper
{
    /// <summary>
    /// REST 请求帮助类
    /// </summary>
    public static class RestHelper
    {
        private static string Tag = "RestHelper";

        /// <summary>
        /// 控制器的基地址 http(s)://ip:port
        /// </summary>
        public static string GetBaseUrl(string ip, int port, bool https = false)
        {
            return string.Format("{0}://{1}:{2}", https ? "https" : "http", ip, port);
        }

        /// <summary>
        /// X-Center 服务上的地址
        /// </summary>
        public static string GetXCenterBaseUrl(string path)
        {
            // Plain concatenation: no separator is inserted between XCenterUrl and path.
            return UrlsConstantsXCenter.XCenterUrl + path;
        }

        /// <summary>
        /// 向控制器发送无内容的请求
        /// </summary>
        public static IRestResponse GetContent(string ip, int port, bool https, string path, Method method)
        {
            var client = new RestClient(GetBaseUrl(ip, port, https));
            // The response is returned whatever its status; callers must inspect it themselves.
            return client.Execute(new RestRequest(path, method));
        }

        /// <summary>
        /// 解析应答 {"code":0,"data":...}：code 为 0 时返回 true，data 为其 JSON
        /// </summary>
        public static bool ProcessResponse(string content, ref string data)
        {
            try
            {
                JObject answer = JObject.Parse(content);
                // A missing code reads as null, which is not 0, so the reply counts as failed.
                // Text that is not a JSON object makes Parse throw and ends in the catch.
                if (answer.Value<int?>("code") != 0)
                {
                    return false;
                }
                // A missing data field still returns true, with data set to null. Objects come
                // back as indented JSON, and a string value comes back without quotes.
                data = answer["data"]?.ToString();
                return true;
            }
            catch (Exception ex)
            {
                // Logged through the two-argument overload, so the level is Info.
                DefaultLogger.Instance.Log(Tag, "ProcessResponse Exception=" + ex.Message);
                return false;
            }
        }
    }
}
