// Stand-in for SI.MarsProxy.Mars.LCTMarsServerProxy, the Mars server and the serial controllers
// behind it (a device): an in-memory register image per equipment, sender card, output port and
// card index. ReadData answers false where no image is there or none of the range was written;
// WriteData fills the image.
using System.Collections.Concurrent;
using System.Collections.Generic;
using SI.MarsProxy.Mode;

namespace SI.MarsProxy.Mars
{
    public class LCTMarsServerProxy
    {
        /// <summary>Port and card index of the controller's own registers.</summary>
        public const byte ControllerPort = 0xFF;
        public const ushort ControllerCard = 0xFFFF;

        private readonly ConcurrentDictionary<string, Dictionary<uint, byte>> _images = new ConcurrentDictionary<string, Dictionary<uint, byte>>();

        public static LCTMarsServerProxy Instance { get; } = new LCTMarsServerProxy();

        /// <summary>True while the program walks the equipments' cards.</summary>
        public bool IsEquipsForeach { get; set; }

        public bool ReadData(out byte[] data, uint address, int length, Equipment equipment, byte portIndex = ControllerPort, ushort cardIndex = ControllerCard, int timeout = 500, string reserve = "", byte senderIndex = 0, int readCount = 1)
        {
            data = null;
            Dictionary<uint, byte> image;
            if (equipment == null || !_images.TryGetValue(Key(equipment, senderIndex, portIndex, cardIndex), out image))
            {
                return false;
            }
            data = new byte[length];
            bool written = false;
            lock (image)
            {
                for (uint i = 0; i < length; i++)
                {
                    byte value;
                    written |= image.TryGetValue(address + i, out value);
                    data[i] = value;
                }
            }
            return written;
        }

        public bool WriteData(byte[] data, uint address, Equipment equipment, byte portIndex = ControllerPort, ushort cardIndex = ControllerCard, byte senderIndex = 0)
        {
            var image = _images.GetOrAdd(Key(equipment, senderIndex, portIndex, cardIndex), key => new Dictionary<uint, byte>());
            lock (image)
            {
                for (uint i = 0; i < data.Length; i++)
                {
                    image[address + i] = data[i];
                }
            }
            return true;
        }

        private static string Key(Equipment equipment, byte senderIndex, byte portIndex, ushort cardIndex)
        {
            return string.Format("{0}/{1}/{2}/{3}", equipment.PortName, senderIndex, portIndex, cardIndex);
        }
    }
}
