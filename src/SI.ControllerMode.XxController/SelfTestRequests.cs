/*
 * Holds register read and write requests for receiver cards. Each constructor copies its arguments
 * into settable properties. The Card classes add nothing beyond their constructors and differ from
 * the V1 classes only by type. The U-Server pair uses an int address and a different parameter
 * order.
 */
namespace SI.ControllerMode.XxController
{
    /// <summary>
    /// 接收卡寄存器读请求
    /// </summary>
    public class SelfTestReadRequestV1
    {
        public SelfTestReadRequestV1(int outputIndex, int cardIndex, uint address, int dataLen, int offset, int subCardId)
        {
            OutputIndex = outputIndex;
            CardIndex = cardIndex;
            Address = address;
            DataLen = dataLen;
            Offset = offset;
            SubCardId = subCardId;
        }

        public int OutputIndex { get; set; }

        public int CardIndex { get; set; }

        /// <summary>
        /// A uint, so the full 32-bit range is allowed; ToString prints it as eight hex digits.
        /// </summary>
        public uint Address { get; set; }

        public int DataLen { get; set; }

        /// <summary>
        /// Stored, but not shown by ToString.
        /// </summary>
        public int Offset { get; set; }

        public int SubCardId { get; set; }

        public override string ToString()
        {
            // For example, output 1, card 2, address 0x1000, length 16 and subcard 0 print
            // "output=1 card=2 address=0x00001000 len=16 subCard=0".
            return string.Format("output={0} card={1} address=0x{2:X8} len={3} subCard={4}", OutputIndex, CardIndex, Address, DataLen, SubCardId);
        }
    }

    /// <summary>
    /// 接收卡寄存器写请求，Data 以 base64 传送
    /// </summary>
    public class SelfTestWriteRequestV1
    {
        public SelfTestWriteRequestV1(int outputIndex, int cardIndex, uint address, byte[] data, int subCardId, bool isBoardcast)
        {
            OutputIndex = outputIndex;
            CardIndex = cardIndex;
            Address = address;
            Data = data;
            SubCardId = subCardId;
            // Not shown by ToString.
            IsBoardcast = isBoardcast;
        }

        public int OutputIndex { get; set; }

        public int CardIndex { get; set; }

        public uint Address { get; set; }

        public byte[] Data { get; set; }

        public int SubCardId { get; set; }

        public bool IsBoardcast { get; set; }

        public override string ToString()
        {
            // Length comes from Data, so 4 bytes print "len=4", and null Data prints an empty
            // "len=" without throwing.
            return string.Format("output={0} card={1} address=0x{2:X8} len={3} subCard={4}", OutputIndex, CardIndex, Address, Data?.Length, SubCardId);
        }
    }

    /// <summary>
    /// 卡寄存器读请求
    /// </summary>
    public class SelfTestReadRequestCard : SelfTestReadRequestV1
    {
        /// <summary>
        /// Passes every argument to the base unchanged; only the type tells the request kind.
        /// </summary>
        public SelfTestReadRequestCard(int outputIndex, int cardIndex, uint address, int dataLen, int offset, int subCardId)
            : base(outputIndex, cardIndex, address, dataLen, offset, subCardId)
        {
        }
    }

    /// <summary>
    /// 卡寄存器写请求
    /// </summary>
    public class SelfTestWriteRequestCard : SelfTestWriteRequestV1
    {
        /// <summary>
        /// Passes every argument to the base unchanged; only the type tells the request kind.
        /// </summary>
        public SelfTestWriteRequestCard(int outputIndex, int cardIndex, uint address, byte[] data, int subCardId, bool isBoardcast)
            : base(outputIndex, cardIndex, address, data, subCardId, isBoardcast)
        {
        }
    }

    /// <summary>
    /// U-Server 接收卡数据采集请求
    /// </summary>
    public class SelfTestReadUServer
    {
        /// <summary>
        /// Positional order differs from V1: subCardId comes before dataLen, and there is no
        /// offset.
        /// </summary>
        public SelfTestReadUServer(int outputIndex, int cardIndex, int address, int subCardId, int dataLen)
        {
            OutputIndex = outputIndex;
            CardIndex = cardIndex;
            Address = address;
            SubCardId = subCardId;
            DataLen = dataLen;
        }

        public int OutputIndex { get; set; }

        public int CardIndex { get; set; }

        /// <summary>
        /// An int, so addresses above 0x7FFFFFFF cannot be held as positive values.
        /// </summary>
        public int Address { get; set; }

        public int SubCardId { get; set; }

        public int DataLen { get; set; }
    }

    /// <summary>
    /// U-Server 接收卡数据写入请求
    /// </summary>
    public class SelfTestWriteUServer
    {
        /// <summary>
        /// Order is address, subCardId, then data, and there is no broadcast flag.
        /// </summary>
        public SelfTestWriteUServer(int outputIndex, int cardIndex, int address, int subCardId, byte[] data)
        {
            OutputIndex = outputIndex;
            CardIndex = cardIndex;
            Address = address;
            SubCardId = subCardId;
            Data = data;
        }

        public int OutputIndex { get; set; }

        public int CardIndex { get; set; }

        public int Address { get; set; }

        public int SubCardId { get; set; }

        public byte[] Data { get; set; }
    }
}
