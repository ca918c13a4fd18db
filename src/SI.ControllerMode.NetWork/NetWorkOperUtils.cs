/*
 * Reads the machine's adapters through NetworkInterface each time it is called; no results are
 * cached. NormalAdapterInfo is an immutable record of an adapter's name, description and operating
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SI.ControllerMode.NetWork
{
    /// <summary>
    /// 本机网络工具
    /// </summary>
    public static class NetWorkOperUtils
    {
        /// <summary>
        /// 本机所有 IPv4 地址（含回环）
        /// </summary>
        public static List<string> GetLocalIpV4List()
        {
            // Collects every unicast address of every adapter, whatever the adapter's status, and
            // keeps only IPv4 ones. The result is an empty list when none exist.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
                .Where(address => address.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(address => address.Address.ToString())
                .ToList();
        }

        /// <summary>
        /// 按名称查找网卡，无此网卡为 null
        /// </summary>
        public static NetworkInterface GetNetWorkInterface(string adapterName)
        {
            // Name must match exactly, since string == is case-sensitive; the first matching
            // adapter wins.
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(adapter => adapter.Name == adapterName);
        }
    }

    /// <summary>
    /// 网卡信息
    /// </summary>
    public class NormalAdapterInfo
    {
        /// <summary>
        /// Values are fixed here, because all setters are private.
        /// </summary>
        public NormalAdapterInfo(string adapterName, string description, bool isOperate)
        {
            AdapterName = adapterName;
            Description = description;
            IsOperate = isOperate;
        }

        public string AdapterName { get; private set; }

        public string Description { get; private set; }

        public bool IsOperate { get; private set; }
    }
}
