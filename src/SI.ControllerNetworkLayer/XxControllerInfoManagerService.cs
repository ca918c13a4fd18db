/*
 * Keeps a concurrent table of controller info keyed by IP and builds that info in two ways. For
 * REST devices, GetXxControllerHwInfo chains calls on XxControllerHwController and
 * XxControllerCabinetController: hardware details, output cards gated on protocol version, IP
 * data, lock state, then cabinet lists cut to the authorized count. For Mars equipment, register
 * reads through LCTMarsServerProxy give a hardware version and, by walking sender, port and chain
 * index, the scan boards wrapped as MarsControllerEquipment. Built info is not stored
 * automatically; callers add it with AddControllerInfo, and Check then tests whether receiver card
 * IDs resolve on a stored controller.
 */
using SI.ControllerMode.XxController;
using Singleton;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SI.ControllerMode;
using SI.ControllerMode.Enum;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.Device;
using SI.MarsProxy.Mars;
using HttpClient;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using CoreHelper;
using RestSharp;
using SI.MarsProxy.Mode;
using SI.MarsProxy.Commom;
using Nova.SampleFrameWork.Log;

namespace SI.ControllerNetworkLayer
{
    public class XxControllerInfoManagerService : AbstractService<XxControllerInfoManagerService>
    {
        /// <summary>
        /// Prefix for log lines from this class.
        /// </summary>
        private static string Tag = "XxControllerInfoManagerService";

        public List<XxControllerInfo> ControllerInfoList
        {
            // Builds a new list on every read, so changes to the returned list never reach the
            // table.
            get
            {
                List<XxControllerInfo> xxControllerInfos = new List<XxControllerInfo>();
                foreach (XxControllerInfo xxControllerInfo in _xxControllerInfoTable.Values)
                {
                    xxControllerInfos.Add(xxControllerInfo);
                }
                return xxControllerInfos;
            }
        }

        /// <summary>
        /// Keyed by ControllerInfo.IpAddress; on the Mars path that field holds the port name.
        /// </summary>
        private ConcurrentDictionary<string, XxControllerInfo> _xxControllerInfoTable = new ConcurrentDictionary<string, XxControllerInfo>();

        public void Clear()
        {
            _xxControllerInfoTable.Clear();
        }

        public XxControllerInfo GetControllerInfo(string ip)
        {
            XxControllerInfo controllerInfo;
            // TryGetValue leaves null when the ip is absent; a null ip throws
            // ArgumentNullException from ConcurrentDictionary.
            _xxControllerInfoTable.TryGetValue(ip, out controllerInfo);
            return controllerInfo;
        }

        public bool Check(string ip, List<ulong> receiverCardIdList)
        {
            // A null list counts as empty, so any stored controller then passes the check.
            if (receiverCardIdList == null)
            {
                receiverCardIdList = new List<ulong>();
            }
            XxControllerInfo controllerInfo = GetControllerInfo(ip);
            if (controllerInfo == null)
            {
                return false;
            }
            foreach (ulong receiverCardId in receiverCardIdList)
            {
                JsonCabinetBasicProp basicProp;
                JsonCabinetInfo cabinetInfo;
                // One receiver card ID that does not resolve fails the whole check.
                if (!controllerInfo.GetReceiverCardInfo(receiverCardId, out basicProp, out cabinetInfo))
                {
                    return false;
                }
            }
            return true;
        }
        public void AddControllerInfo(XxControllerInfo controllerInfo)
        {
            if (controllerInfo == null)
            {
                return;
            }
            // The indexer overwrites, so a later controller with the same IP replaces the earlier
            // entry.
            _xxControllerInfoTable[controllerInfo.ControllerInfo.IpAddress] = controllerInfo;
        }

        public bool GetXxControllerHwInfo(XxDeviceInfo deviceInfo, out XxControllerInfo controllerInfo, bool flag = true)
        {
            // The out value is never null, even on failure; on a false return it may be partly
            // filled.
            controllerInfo = new XxControllerInfo();
            ControllerDetailInfo detailInfo = XxControllerHwController.Instance.GetHw(deviceInfo);
            if (detailInfo == null)
            {
                return false;
            }
            // The address is replaced with the device's IP so that the table key matches the
            // address used for later requests.
            detailInfo.IpAddress = deviceInfo.Ip;
            if (string.IsNullOrEmpty(detailInfo.CustomName))
            {
                detailInfo.CustomName = detailInfo.Name;
            }
            controllerInfo.ControllerInfo = detailInfo;
            controllerInfo.ModelId = detailInfo.ModelID;

            // Cards are fetched only for protocol 1.1 or newer, or when an XCenter is selected;
            // otherwise CardsInfo is set to null.
            if (XxControllerHwController.Instance.GetHwVersion(deviceInfo))
            {
                var cardInfos = XxControllerHwController.Instance.GetHwCards(deviceInfo);
                controllerInfo.ControllerInfo.CardsInfo = cardInfos;
            }
            else
            {
                controllerInfo.ControllerInfo.CardsInfo = null;
            }

            // Missing IP data fails the whole call, but a failed lock query does not; its null
            // result is stored as the LockState.
            IpAddressData addressData = XxControllerHwController.Instance.GetHwIpAddress(deviceInfo.Ip);
            if (addressData == null)
            {
                return false;
            }
            controllerInfo.ConnectionMode = deviceInfo.ConnectionMode;
            controllerInfo.IpAddressData = addressData;
            LockState lockState = XxControllerHwController.Instance.SetHwLock(deviceInfo.Ip, HwlockMode.Query);
            controllerInfo.LockState = lockState;
            // With flag false the cabinet queries are skipped and true is returned with the
            // cabinet lists left unset.
            if (!flag)
            {
                return true;
            }
            NormalSingleton<XxControllerCabinetController>.Instance.MxPostCabinetStateOp(deviceInfo.Ip);
            List<JsonCabinetBasicProp> cabinetBaseinfo = NormalSingleton<XxControllerCabinetController>.Instance.GetCabinetBaseinfo(deviceInfo.Ip);
            // A null base info list fails the call, whereas a null cabinet list below is replaced
            // by an empty one.
            if (cabinetBaseinfo == null)
            {
                return false;
            }
            List<string> temp = new List<string>();
            foreach (var item in cabinetBaseinfo)
            {
                temp.Add(item.UserVer);
            }
            // Sorting by Id first makes the cut below keep the lowest IDs.
            cabinetBaseinfo.Sort((basicProp1, basicProp2) => basicProp1.Id.CompareTo(basicProp2.Id));
            List<JsonCabinetBasicProp> cabinetBaseinfo1 = new List<JsonCabinetBasicProp>();

            // Authorizing() returning -1 means no limit and the full list is kept. Otherwise the
            // first N sorted entries are kept: for 10 cabinets and a limit of 4, IDs in positions
            // 0 to 3 stay; a limit of 0, or any other negative value, leaves the list empty.
            if (NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing() == -1)
            {
                cabinetBaseinfo1 = cabinetBaseinfo;
            }
            else
            {
                var count = cabinetBaseinfo.Count;
                if (count > NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing())
                {
                    count = NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing();
                }
                for (int i = 0; i < count; i++)
                {
                    cabinetBaseinfo1.Add(cabinetBaseinfo[i]);
                }
            }

            List<JsonCabinetInfo> cabinetInfos = NormalSingleton<XxControllerCabinetController>.Instance.GetCabinet(deviceInfo.Ip);
            if (cabinetInfos == null)
            {
                cabinetInfos = new List<JsonCabinetInfo>();
            }
            // The same sort and authorization cut as for base info are applied to the detailed
            // cabinet list.
            cabinetInfos.Sort((cabinetInfo1, cabinetInfo2) => cabinetInfo1.ID.CompareTo(cabinetInfo2.ID));
            List<JsonCabinetInfo> infoList = new List<JsonCabinetInfo>();
            if (NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing() == -1)
            {
                infoList = cabinetInfos;
            }
            else
            {
                var count = cabinetInfos.Count;
                if (count > NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing())
                {
                    count = NormalSingleton<EquipmentAuthorizingService>.Instance.Authorizing();
                }
                for (int i = 0; i < count; i++)
                {
                    infoList.Add(cabinetInfos[i]);
                }
            }
            // The plain lists hold the authorized subset and the All lists the full sorted lists;
            // with no limit both refer to the same list instance.
            controllerInfo.CabinetBaseinfoList = cabinetBaseinfo1;
            controllerInfo.CabinetBaseinfoListAll = cabinetBaseinfo;
            controllerInfo.CabinetInfoList = infoList;
            controllerInfo.CabinetInfoListAll = cabinetInfos;
            return true;
        }

        public MarsController GetMarsControllerHwInfo(Equipment equipment)
        {
            // Builds controller info from the equipment record alone, using the port name as both
            // display name and address, then adds a version string and the discovered scan boards.
            var controllerInfo = new XxControllerInfo();
            controllerInfo.ConnectionMode = EquipmentConnectionMode.Mars;
            controllerInfo.ModelId = (ushort)equipment.ModelId;
            var detailInfo = new ControllerDetailInfo();
            controllerInfo.ControllerInfo = detailInfo;
            detailInfo.CustomName = equipment.PortName;
            detailInfo.IpAddress = equipment.PortName;
            byte[] applicationData;
            // The read's return value is ignored; only a 4-byte result sets HwVersion, otherwise
            // it stays unset.
            LCTMarsServerProxy.Instance.ReadData(out applicationData, 0x0410_0004, 4, equipment);
            if (applicationData != null && applicationData.Length == 4)
            {
                detailInfo.HwVersion = $"{(NSCardType)Convert.ToUInt16(equipment.ModuleID, 16)} V{applicationData[0]}.{applicationData[1]}.{applicationData[2]}.{applicationData[3]}";
            }
            // An empty LockState is used; the Mars path makes no lock query.
            controllerInfo.LockState = new LockState();
            var ScanBoards = GetScandBoards(controllerInfo, equipment);

            var marsController = new MarsController();
            marsController._xxControllerInfo = controllerInfo;
            marsController._marsControllerEquipments = ScanBoards;

            return marsController;
        }

        /// <summary>
        /// to get xxControllerInfo without cards,use when get cards fail.
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        public XxControllerInfo GetMarsControllerHwInfoNoCards(Equipment equipment)
        {
            // Fills the same header fields as GetMarsControllerHwInfo but makes no register reads.
            var controllerInfo = new XxControllerInfo();
            controllerInfo.ConnectionMode = EquipmentConnectionMode.Mars;
            controllerInfo.ModelId = (ushort)equipment.ModelId;
            var detailInfo = new ControllerDetailInfo();
            controllerInfo.ControllerInfo = detailInfo;
            detailInfo.CustomName = equipment.PortName;
            detailInfo.IpAddress = equipment.PortName;


            controllerInfo.LockState = new LockState();
            return controllerInfo;
        }

        //Reg State
        private bool GetPortStates(int portNum, Equipment equipment, ref List<int> linkStates)
        {
            // Reads 512 bytes at 0x0200_0000 and takes the low nibble of bytes 31, 159, 294 and
            // 295, each nibble covering four ports offset by 0, 4, 8 and 12. Example: data[31] =
            // 0x05 adds ports 0 and 2, and data[159] = 0x0A adds ports 5 and 7. Ports come out in
            // ascending order, which GetScandBoards relies on.
            byte[] data;
            var res = LCTMarsServerProxy.Instance.ReadData(out data, 0x0200_0000, 512, equipment);
            if (res)
            {
                var link1 = data[31] & 0x0f;
                linkStates.AddRange(GetLinkStates(link1));
                var link5 = data[159] & 0x0f;
                linkStates.AddRange(GetLinkStates(link5).Select(x => x + 4));

                var link9 = data[294] & 0x0f;
                linkStates.AddRange(GetLinkStates(link9).Select(x => x + 8));

                var link13 = data[295] & 0x0f;
                linkStates.AddRange(GetLinkStates(link13).Select(x => x + 12));

                // Above 16 ports, a second 4-byte read at 0x0201_0000 covers ports 16 to 31 in the
                // same way.
                if (portNum > 16)
                {
                    res = LCTMarsServerProxy.Instance.ReadData(out data, 0x0201_0000, 4, equipment);
                    if (res)
                    {
                        var link17 = data[0] & 0x0f;
                        linkStates.AddRange(GetLinkStates(link17).Select(x => x + 16));
                        var link21 = data[1] & 0x0f;
                        linkStates.AddRange(GetLinkStates(link21).Select(x => x + 20));


                        var link25 = data[2] & 0x0f;
                        linkStates.AddRange(GetLinkStates(link25).Select(x => x + 24));
                        var link29 = data[3] & 0x0f;
                        linkStates.AddRange(GetLinkStates(link29).Select(x => x + 28));
                    }
                    else
                        return false;
                }
            }
            else
            {
                return false;//通信失败
            }

            return true;
        }

        public List<MarsControllerEquipment> GetScandBoards(XxControllerInfo controllerInfo, Equipment equipment)
        {
            // Equipment with more than one sender takes the H-series path, which scans every port
            // without checking links.
            if (equipment.Count > 1)
            {
                return GetScandBoardsHSeries(controllerInfo, equipment);
            }

            var portNum = PortNumHelper.GetPortNumber(equipment.ModelId);

            List<MarsControllerEquipment> scanList = new List<MarsControllerEquipment>();
            List<int> linkStates = new List<int>();
            // A failed link read gives an empty list and no card reads.
            var res = GetPortStates(portNum, equipment, ref linkStates);
            if (!res)
                return scanList;

            // This point is reached only with Count at most 1, so the outer loop runs once, or
            // never for 0.
            for (byte j = 0; j < equipment.Count; j++)
            {
                for (byte list_index = 0; list_index < linkStates.Count; list_index++)
                {
                    byte i = (byte)(linkStates[list_index]);
                    // The break is valid because linkStates is ascending: with portNum 8 and links
                    // {0,2,9}, ports 0 and 2 are scanned and the loop stops at 9.
                    if (i >= portNum)
                    {
                        break;
                    }
                    GetCards(controllerInfo, equipment, scanList, j, i);
                }
            }
            return scanList;
        }
        //NEW H系列的新顺序
        public List<MarsControllerEquipment> GetScandBoardsHSeries(XxControllerInfo controllerInfo, Equipment equipment)
        {
            // Scans every sender j against every port i from 0 to portNum-1, so each port with
            // nothing connected still costs at least one failed read.
            var portNum = PortNumHelper.GetPortNumber(equipment.ModelId);

            List<MarsControllerEquipment> scanList = new List<MarsControllerEquipment>();
            for (byte j = 0; j < equipment.Count; j++)
            {
                for (byte i = 0; i < portNum; i++)
                {
                    GetCards(controllerInfo, equipment, scanList, j, i);
                }
            }
            return scanList;
        }

        private static void GetCards(XxControllerInfo controllerInfo, Equipment equipment, List<MarsControllerEquipment> scanList, byte j, byte i)
        {
            // Walks chain positions from index 0 on sender j, port i, reading 16 bytes at address
            // 0; the first failed read ends the walk, so no card past a gap is found.
            UInt16 index = 0;
            bool readStatus = true;
            while (readStatus)
            {
                byte[] applicationData;
                readStatus = LCTMarsServerProxy.Instance.ReadData(out applicationData, 0x000_0000, 16, equipment, i, index, 500, "", j, 1);
                if (readStatus)
                {
                    string sn = "";
                    byte[] snData;
                    // For each card found, a 256-byte block at 0x0800_0000 supplies the serial
                    // text and software name.
                    bool snReadResult = LCTMarsServerProxy.Instance.ReadData(out snData, 0x0800_0000, 256, equipment, i, index, 500, "", j, 1);

                    if (snReadResult)
                    {
                        // Bytes 4 to 7 are written as unpadded lowercase hex joined by dots:
                        // {0x0A,0x01,0x00,0xFF} gives "a.1.0.ff". If the read fails, sn stays
                        // empty.
                        sn = snData[4].ToString("x") + "." + snData[5].ToString("x") + "." + snData[6].ToString("x") + "." + snData[7].ToString("x");
                    }

                    // The name is ASCII from byte 8 onward; Trim runs before the NUL characters
                    // are removed.
                    string softWareName = snReadResult && snData != null ? Encoding.ASCII.GetString(snData.Skip(8).ToArray()).Trim().Replace("\0", "") : "";

                    // Little-endian: bytes {0x34,0x12} give module ID 0x1234.
                    UInt16 moduleId = (UInt16)(applicationData[0] + (applicationData[1] << 8));
                    string cardName = NormalSingleton<ScanBoardProgramVersionReader>.Instance.GetScanBoardNameByModuleID(moduleId, softWareName);
                    if (string.IsNullOrWhiteSpace(cardName))
                    {
                        // Any name lookup that yields blank text is shown as "unknown".
                        cardName = "unknown";
                    }
                    JsonCabinetInfo cabinetInfo = new JsonCabinetInfo();
                    byte[] cabinetData;
                    bool cabinetReadResult = LCTMarsServerProxy.Instance.ReadData(out cabinetData, 0x0600_0200, 256, equipment, i, index, 500, "", j, 1);
                    // Text fields are read only when the 256-byte block at 0x0600_0200 starts with
                    // 0x5A: 32 bytes at 0xA0 for the manufacturer and 32 bytes at 0xC0 for the
                    // cabinet type.
                    if (cabinetReadResult && cabinetData[0] == 0x5A)
                    {
                        cabinetInfo.Manufacture = Encoding.ASCII.GetString(cabinetData.Skip(0x00A0).Take(0x20).ToArray()).Trim();
                        cabinetInfo.CabType = Encoding.ASCII.GetString(cabinetData.Skip(0x00C0).Take(0x20).ToArray()).Trim();
                    }
                    else
                    {
                        cabinetInfo.Manufacture = "unknown";
                        cabinetInfo.CabType = "unknown";
                    }

                    cabinetInfo.RvCardName = cardName;
                    // OutputId is the port and Index the card's position along that port's chain.
                    cabinetInfo.OutputId = i;
                    cabinetInfo.Index = index;


                    JsonCabinetBasicProp basicProp = new JsonCabinetBasicProp();
                    basicProp.ModelId = moduleId;
                    // On this path UserVer carries the dotted serial string built above.
                    basicProp.UserVer = sn;

                    MarsControllerEquipment mxEquipment = new MarsControllerEquipment(controllerInfo, cabinetInfo, basicProp);
                    // For a custom name N this gives, for sender 0, port 2 and index 1, "N_0_2_1",
                    // which is unique per controller, sender, port and position.
                    mxEquipment.Id2 = controllerInfo.ControllerInfo.CustomName + string.Format("_{0}_{1}_{2}", j, i, index);
                    mxEquipment.SenderIndex = j;
                    scanList.Add(mxEquipment);
                }
                // index advances after failed reads too, but a failed read has already set
                // readStatus false and ended the loop.
                index++;
            }
        }

        /// <summary>
        /// 从linkStates中获取1-4中亮的link
        /// </summary>
        /// <param name="link1_4">1-4整数表示link1到link4的数据</param>
        /// <returns></returns>
        private static List<int> GetLinkStates(int link1_4)
        {
            // Adds k for each set bit k among bits 0 to 3, in ascending order; higher bits are
            // ignored. Example: 0x0B gives {0,1,3}.
            List<int> stateList = new List<int>();
            if ((link1_4 & 0x01) == 0x01)
            {
                stateList.Add(0);
            }
            if ((link1_4 >> 1 & 0x01) == 0x01)
            {
                stateList.Add(1);
            }
            if ((link1_4 >> 2 & 0x01) == 0x01)
            {
                stateList.Add(2);
            }
            if ((link1_4 >> 3 & 0x01) == 0x01)
            {
                stateList.Add(3);
            }
            return stateList;
        }

        public LockState GetLockState(string ip)
        {
            // A Query-mode call through SetHwLock; with an XCenter selected it is answered by
            // XCenterService.
            return XxControllerHwController.Instance.SetHwLock(ip, HwlockMode.Query);
        }
    }
}
