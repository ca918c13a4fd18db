/*
 * Copies a fixed set of parameter memory blocks from one board into .bin files in a folder, and
 * can overwrite nine of those blocks with cleared data. The board is picked by IP, output index
 * and card index. Each named block is handled the same way: a hex address string and a byte length
 * from ThirdGenerationScanBoardPrimaryConstants become a read or write request, and
 * XxControllerSelfTestToolController sends it. A read comes back as Base64 text, is decoded and is
 * written to a file named after the block; each read has its own try, so one failing block does
 * not stop the rest. Clears run in ascending address order, stop at the first block that fails,
 * and report the outcome as one bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SI.ControllerMode.XxController;
using Singleton;
using Frame.Utilities.Helper;

namespace SI.ControllerNetworkLayer.SelfTestDoor
{
    /// <summary>
    /// 自测试门
    /// </summary>
    public class SelfTestOperate
        : NormalSingleton<SelfTestOperate>
    {
        #region 读取主要参数

        /// <summary>
        /// Reads each block in turn into filesPath: first the eleven blocks that have their own
        /// methods, then the thirteen table entries in ReadParametersOther. Nothing is returned and
        /// no failure is reported, so a block whose read fails simply gets no new file. A caller
        /// that needs every file must check the folder. The folder must already exist, because
        /// File.WriteAllBytes does not create directories; when it is absent, every write throws
        /// and is swallowed.
        /// </summary>
        public void ReadPrimaryInfo(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = 0)
        {
            ReadParameters200(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters300(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters400(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters500(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters600(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParametersE00(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParametersF00(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters1000(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters1C00(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters1B00(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParameters1D00(ip, filesPath, type, outputIndex, cardIndex, subCardId);

            ReadParametersOther(ip, filesPath, outputIndex, cardIndex, subCardId);
        }

        /// <summary>
        /// Reads the 0x800-byte (2048) block at 0x2000000 and saves it as 200.bin. Every
        /// ReadParameters method below repeats these steps with only the constants and file name
        /// changed: parse the two indexes, parse the hex address, send a read request, decode the
        /// Base64 reply and write the file. Any exception from parsing, the request, decoding or
        /// the file write is caught and dropped, so the method always returns normally.
        /// </summary>
        private void ReadParameters200(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                // The file goes directly inside filesPath, joined with a backslash;
                // File.WriteAllBytes replaces an existing file of the same name.
                string readPath = filesPath + @"\200.bin";
                // Both indexes arrive as decimal text. A non-numeric value makes int.Parse throw,
                // the catch absorbs it, and no read is sent.
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                // The address constant is hex digits with no 0x prefix, so it is parsed base 16:
                // "2000000" becomes 0x2000000, which is 33554432.
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters200Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters200Length;

                // Every address used here is positive, so the uint cast keeps its value. subCardId
                // is forwarded unchanged.
                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                // The call is synchronous and returns the block's bytes as a Base64 string.
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                // Convert.FromBase64String throws on null or malformed text before anything is
                // written, so a bad reply leaves any older file at this path untouched.
                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps as ReadParameters200, for the 0x2000-byte (8192) block at 0x3000000, saved as
        /// 300.bin.
        /// </summary>
        private void ReadParameters300(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\300.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters300Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters300Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 65536 bytes at 0x4000000, saved as 400.bin; this block and 1d00 are the
        /// largest named reads.
        /// </summary>
        private void ReadParameters400(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\400.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters400Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters400Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 0xC00 (3072) bytes at 0x5000000, saved as 500.bin.
        /// </summary>
        private void ReadParameters500(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\500.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters500Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters500Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 0x400 (1024) bytes at 0x6000000, saved as 600.bin.
        /// </summary>
        private void ReadParameters600(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\600.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters600Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters600Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Same steps, for 0x200 (512) bytes at 0xE000000, saved as e00.bin. Base-16 parsing
        /// accepts the lower-case letter in the address text.
        /// </summary>
        private void ReadParametersE00(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\e00.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.ParametersE00Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.ParametersE00Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 0x800 (2048) bytes at 0xF000000, saved as f00.bin.
        /// </summary>
        private void ReadParametersF00(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\f00.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.ParametersF00Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.ParametersF00Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Same steps, for 0x1000 (4096) bytes at 0x10000000 (268435456), saved as 1000.bin.
        /// </summary>
        private void ReadParameters1000(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\1000.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1000Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters1000Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Same steps, for 0x200 (512) bytes at 0x1C000000, saved as 1c00.bin. ReadPrimaryInfo
        /// calls this before the 1B00 read.
        /// </summary>
        private void ReadParameters1C00(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\1c00.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1C00Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters1C00Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 0x200 (512) bytes at 0x1B000000, saved as 1b00.bin.
        /// </summary>
        private void ReadParameters1B00(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\1b00.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1B00Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters1B00Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Same steps, for 0x10000 (65536) bytes at 0x1D000000, saved as 1d00.bin.
        /// </summary>
        private void ReadParameters1D00(string ip, string filesPath, int type, string outputIndex, string cardIndex, int subCardId = -1)
        {
            try
            {
                string readPath = filesPath + @"\1d00.bin";
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1D00Address, 16);
                int lengthInt = ThirdGenerationScanBoardPrimaryConstants.Parameters1D00Length;

                var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                File.WriteAllBytes(readPath, Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Reads blocks that have no named constants, using a table of (file name, hex address
        /// text, length) that is rebuilt on each call. Unlike the other readers, it loops over the
        /// table with one try per entry, so a failing entry is skipped and the next one still runs.
        /// The two indexes are parsed again on each pass, so a bad index makes every entry fail.
        /// </summary>
        private void ReadParametersOther(string ip, string filesPath, string outputIndex, string cardIndex, int subCardId = -1)
        {
            List<Tuple<string, string, int>> list = new List<Tuple<string, string, int>>();
            // The number 6000200 is turned into text and then parsed as hex. That gives address
            // 0x6000200 and 512 bytes, saved as 6000200.bin.
            list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 6000200), (6000200).ToString(), 0x200));
            // Adds eight consecutive 0x4000-byte (16384) blocks, 131072 bytes in all, saved as
            // 3700.bin through 3707.bin.
            for (int i = 0; i < 8; i++)
            {
                // The address is built with decimal arithmetic and then parsed as hex. This works
                // because i stays below 8, so adding i*10000 only sets one digit and never
                // carries. For i = 3: 37000000 + 30000 = 37030000, the text "37030000", address
                // 0x37030000, file 3703.bin.
                list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 3700 + i), (37000000 + (i * 10000)).ToString(), 0x4000));
            }

            // The file names of these four entries are the first four digits of the address.
            // 0x33000000 takes 0x1000 (4096) bytes; 0x21000000, 0x22000000 and 0x23000000 take
            // 0x800 (2048) bytes each.
            list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 3300), 33000000.ToString(), 0x1000));
            list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 2100), 21000000.ToString(), 0x800));
            list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 2200), 22000000.ToString(), 0x800));
            list.Add(new Tuple<string, string, int>(string.Format("{0}.bin", 2300), 23000000.ToString(), 0x800));

            // Entries are read in table order, 13 in all: 6000200, the eight 37 blocks, 3300, then
            // 2100 to 2300.
            for (int i = 0; i < list.Count; i++)
            {
                var info = list[i];
                try
                {
                    string readPath = filesPath + @"\" + info.Item1;
                    int outputIndexInt = int.Parse(outputIndex);
                    int cardIndexInt = int.Parse(cardIndex);
                    // Item2 is hex digit text and is parsed base 16, the same way as the named
                    // constants.
                    int addressInt = Convert.ToInt32(info.Item2, 16);
                    int lengthInt = info.Item3;

                    var request = new SelfTestReadRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, lengthInt, 0, subCardId);
                    string result = XxControllerSelfTestToolController.Instance.GetV1(ip, request, 150000);

                    File.WriteAllBytes(readPath, Convert.FromBase64String(result));
                }
                catch (Exception ex)
                {
                    
                }
            }
        }

        #endregion

        #region 清除主要参数

        /// <summary>
        /// Clears nine blocks in ascending address order, from 200 through 1C00. The 1B00 and 1D00
        /// blocks that ReadPrimaryInfo reads are not written here. The &amp;&amp; chain
        /// short-circuits: the first clear that returns false ends the sequence, later blocks keep
        /// their contents, and false is returned. True means all nine writes returned true.
        /// isBoardcast, subcardid and isSingleBoard are passed unchanged to each step.
        /// </summary>
        public bool ClearPrimaryInfo(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1,bool isSingleBoard=true)
        {
            return ClearParameters200(ip, type, outputIndex, cardIndex, isBoardcast, subcardid,isSingleBoard)
                && ClearParameters300(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParameters400(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParameters500(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParameters600(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParametersE00(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParametersF00(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParameters1000(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard)
                && ClearParameters1C00(ip, type, outputIndex, cardIndex, isBoardcast, subcardid, isSingleBoard);
        }

        /// <summary>
        /// Writes a clear buffer over the 0x800-byte block at 0x2000000; the other ClearParameters
        /// methods repeat these steps with their own constants. Returns the WriteV1 result, or
        /// false when parsing, building the buffer or the write throws.
        /// </summary>
        private bool ClearParameters200(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1,bool isSingleBoard=true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters200Address, 16);
                // The buffer length comes from the block's length constant, so the write spans the
                // same range that ReadParameters200 saves.
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters200Length);
                // SubCardId is assigned in both branches below, after construction, so any value
                // the constructor set there is replaced.
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                // Sub-card 0xFF is used only for a broadcast with isSingleBoard false. A broadcast
                // with isSingleBoard true, or any non-broadcast, uses the caller's subcardid,
                // which defaults to -1. Example: isBoardcast true and isSingleBoard false give
                // 255; isBoardcast true, isSingleBoard true and subcardid 2 give 2.
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                // The bool from WriteV1 is returned as it is, and it decides whether
                // ClearPrimaryInfo goes on to the next block.
                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                // The failure becomes false instead of an exception, so ClearPrimaryInfo stops
                // without an exception reaching its caller.
                return false;
            }
        }

        /// <summary>
        /// Same steps as ClearParameters200, for the 0x2000-byte block at 0x3000000.
        /// </summary>
        private bool ClearParameters300(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters300Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters300Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 65536-byte block at 0x4000000.
        /// </summary>
        private bool ClearParameters400(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters400Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters400Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0xC00-byte block at 0x5000000.
        /// </summary>
        private bool ClearParameters500(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters500Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters500Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0x400-byte block at 0x6000000.
        /// </summary>
        private bool ClearParameters600(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters600Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters600Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0x200-byte block at 0xE000000.
        /// </summary>
        private bool ClearParametersE00(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.ParametersE00Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.ParametersE00Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0x800-byte block at 0xF000000.
        /// </summary>
        private bool ClearParametersF00(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.ParametersF00Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.ParametersF00Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0x1000-byte block at 0x10000000.
        /// </summary>
        private bool ClearParameters1000(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1000Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters1000Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps, for the 0x200-byte block at 0x1C000000; this is the last clear in the
        /// ClearPrimaryInfo chain.
        /// </summary>
        private bool ClearParameters1C00(string ip, int type, string outputIndex, string cardIndex, bool isBoardcast = false, int subcardid = -1, bool isSingleBoard = true)
        {
            try
            {
                int outputIndexInt = int.Parse(outputIndex);
                int cardIndexInt = int.Parse(cardIndex);
                int addressInt = Convert.ToInt32(ThirdGenerationScanBoardPrimaryConstants.Parameters1C00Address, 16);
                byte[] data = XxControllerHelper.MakeClearPrimaryData(ThirdGenerationScanBoardPrimaryConstants.Parameters1C00Length);
                var request = new SelfTestWriteRequestV1(outputIndexInt, cardIndexInt, (uint)addressInt, data, -1, isBoardcast);
                if (!isSingleBoard && isBoardcast)
                {
                    request.SubCardId = 0xff;
                }
                else
                {
                    request.SubCardId = subcardid;
                }

                return XxControllerSelfTestToolController.Instance.WriteV1(ip, request, 30000);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the address, length and file name of each named parameter block. Addresses are hex
    /// digit strings without a prefix and are parsed base 16 by the callers; lengths are byte
    /// counts.
    /// </summary>
    public class ThirdGenerationScanBoardPrimaryConstants
    {
        #region 控制板控制参数
        /// <summary>
        /// Parsed base 16, this is 0x2000000, which is 33554432.
        /// </summary>
        public const string Parameters200Address = "2000000";

        /// <summary>
        /// 0x800 is 2048 bytes.
        /// </summary>
        public const int Parameters200Length = 0x800;

        public const string Parameters200ReadFileName = "200.bin";

        #endregion

        #region 显示效果参数
        public const string Parameters300Address = "3000000";

        public const int Parameters300Length = 0x2000;

        public const string Parameters300ReadFileName = "300.bin";

        #endregion

        #region 模组输出配置
        public const string Parameters400Address = "4000000";

        /// <summary>
        /// 65536 equals 0x10000, the same length as the 1D00 block.
        /// </summary>
        public const int Parameters400Length = 65536;

        public const string Parameters400ReadFileName = "400.bin";

        #endregion

        #region 元器件参数
        public const string Parameters500Address = "5000000";

        public const int Parameters500Length = 0xc00;

        public const string Parameters500ReadFileName = "500.bin";

        #endregion

        #region 系统参数
        public const string Parameters600Address = "6000000";

        public const int Parameters600Length = 0x400;

        public const string Parameters600ReadFileName = "600.bin";

        #endregion

        #region 巡检管理参数
        /// <summary>
        /// The hex letter is lower case; parsed base 16, this is 0xE000000, which is 234881024.
        /// </summary>
        public const string ParametersE00Address = "e000000";

        public const int ParametersE00Length = 0x200;

        public const string ParametersE00ReadFileName = "e00.bin";

        #endregion

        #region
        public const string ParametersF00Address = "f000000";

        public const int ParametersF00Length = 0x800;

        public const string ParametersF00ReadFileName = "f00.bin";

        #endregion

        #region 防护参数
        /// <summary>
        /// Eight hex digits: 0x10000000, which is 268435456.
        /// </summary>
        public const string Parameters1000Address = "10000000";

        public const int Parameters1000Length = 0x1000;

        public const string Parameters1000ReadFileName = "1000.bin";

        #endregion

        #region 防护参数
        /// <summary>
        /// Parsed base 16, this is 0x1C000000, which is 469762048, still below int.MaxValue, so
        /// Convert.ToInt32 succeeds.
        /// </summary>
        public const string Parameters1C00Address = "1c000000";

        public const int Parameters1C00Length = 0x200;

        public const string Parameters1C00ReadFileName = "1c00.bin";

        #endregion

        #region 防护参数
        public const string Parameters1B00Address = "1b000000";

        public const int Parameters1B00Length = 0x200;

        public const string Parameters1B00ReadFileName = "1b00.bin";

        #endregion

        #region 防护参数
        public const string Parameters1D00Address = "1d000000";

        public const int Parameters1D00Length = 0x10000;

        public const string Parameters1D00ReadFileName = "1d00.bin";

        #endregion

        #region

        //37本 196608
        public const string Parameters37Address = "37000000";

        /// <summary>
        /// 196608 is 0x30000, three times 65536.
        /// </summary>
        public const int Parameters37Length = 196608;

        public const string Parameters37ReadFileName = "3700.bin";
        #endregion 
    }
}
