/*
 * Provides one static helper that returns a new array of the requested length with every byte set
 * to 0xFF; a length of zero yields an empty array.
 */
using Frame.Utilities.Helper;
using HttpClient;
using RestSharp;
using CoreHelper;

namespace SI.ControllerNetworkLayer
{
    public class XxControllerHelper
    {
        //生成清空 记位数据
        public static byte[] MakeClearPrimaryData(int parametersLength)
        {
            byte[] data = new byte[parametersLength];
            for (int j = 0; j < parametersLength; j++)
            {
                data[j] = 0xFF;
            }
            return data;
        }
    }
}
