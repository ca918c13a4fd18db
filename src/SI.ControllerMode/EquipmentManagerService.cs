/*
 * Keeps three concurrent tables keyed by IP text: controllers, Mars scan boards, and U-Server
 * controllers. Every controller add goes through AddController, which rejects entries without an
 * IP and replaces any entry with the same IP. Mars boards are stored only after their controller
 * was accepted. The list properties build new lists on each read, so later changes to the tables
 * do not reach lists already taken.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SI.ControllerMode.Device;
using SI.ControllerMode.NetWork;
using SI.ControllerMode.XxController;
using SI.ControllerMode.XxController.UServer;
using Singleton;

namespace SI.ControllerMode
{
    /// <summary>
    /// 程序已知的控制器及其接收卡
    /// </summary>
    public class EquipmentManagerService : AbstractService<EquipmentManagerService>
    {
        private ConcurrentDictionary<string, XxControllerInfo> _controllerTable = new ConcurrentDictionary<string, XxControllerInfo>();

        /// <summary>
        /// Keyed by the Mars controller's IP, with one list of boards per controller.
        /// </summary>
        private ConcurrentDictionary<string, List<MarsControllerEquipment>> _scanBoardTable = new ConcurrentDictionary<string, List<MarsControllerEquipment>>();

        private ConcurrentDictionary<string, ControllerUServer> _uServerControllerTable = new ConcurrentDictionary<string, ControllerUServer>();

        /// <summary>
        /// 已知的控制器
        /// </summary>
        public List<XxControllerInfo> ControllerInfoList
        {
            // Copies references, so the list is a snapshot but its items are the stored objects
            // themselves.
            get { return _controllerTable.Values.ToList(); }
        }

        /// <summary>
        /// Mars 控制器的扫描板
        /// </summary>
        public List<MarsControllerEquipment> ScanBoardList
        {
            // Flattens every controller's boards into one list; order across controllers is not
            // defined.
            get { return _scanBoardTable.Values.SelectMany(list => list).ToList(); }
        }

        /// <summary>
        /// 未读取板卡的 U-Server 控制器
        /// </summary>
        public List<ControllerUServer> UServerControllerList
        {
            get { return _uServerControllerTable.Values.ToList(); }
        }

        /// <summary>
        /// Mx, Cx and Mars controllers are all stored alike in the one table; only the method name
        /// differs.
        /// </summary>
        public void AddMxController(XxControllerInfo controllerInfo)
        {
            AddController(controllerInfo);
        }

        public void AddCxController(XxControllerInfo controllerInfo)
        {
            AddController(controllerInfo);
        }

        public void AddMarsController(XxControllerInfo controllerInfo)
        {
            AddController(controllerInfo);
        }

        public void AddMarsController(MarsController marsController)
        {
            // Boards are skipped whenever the controller itself is rejected.
            if (marsController == null || !AddController(marsController._xxControllerInfo))
            {
                return;
            }
            // A null board list is stored as empty, and adding the same controller again replaces
            // its boards.
            _scanBoardTable[marsController._xxControllerInfo.ControllerInfo.IpAddress] = marsController._marsControllerEquipments ?? new List<MarsControllerEquipment>();
        }

        public void AddUServerController(ControllerUServer controllerUServer)
        {
            if (controllerUServer != null)
            {
                // Replaces any controller with the same ip; a null ip throws
                // ArgumentNullException.
                _uServerControllerTable[controllerUServer.ip] = controllerUServer;
            }
        }

        /// <summary>
        /// 清除所有控制器及接收卡
        /// </summary>
        public void ClearControllerReceiverCard()
        {
            _controllerTable.Clear();
            _scanBoardTable.Clear();
            _uServerControllerTable.Clear();
        }

        public XxControllerInfo GetControllerInfo(string ip)
        {
            XxControllerInfo controllerInfo;
            // The null check is needed because TryGetValue throws on a null key.
            return ip != null && _controllerTable.TryGetValue(ip, out controllerInfo) ? controllerInfo : null;
        }

        /// <summary>
        /// 5GbE 网卡信息：本网络层不管理 5GbE 网卡，总是 null
        /// </summary>
        public NormalAdapterInfo GetFiveGbEAdapterInfo(string adapterName)
        {
            return null;
        }

        private bool AddController(XxControllerInfo controllerInfo)
        {
            // Null info, null ControllerInfo or null IpAddress all end here with false.
            if (controllerInfo?.ControllerInfo?.IpAddress == null)
            {
                return false;
            }
            // Last add wins for an IP, and the true result lets AddMarsController store the
            // boards.
            _controllerTable[controllerInfo.ControllerInfo.IpAddress] = controllerInfo;
            return true;
        }
    }
}
