/*
 * Computes three different 16-bit checksums over byte arrays. Each static method works on its own
 * and shares no state with the others.
 */
namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Класс для расчета контрольных сумм CRC16, CRC_CCITT, CRC_Flash
    /// </summary>
    public sealed class CalcHelper
    {
        public static short CalcCRC16(byte[] data)
        {
            int i = 0;
            // The seed 0x1D0F is also the result for an empty array. Bytes are folded in high byte
            // first.
            short crc = 0x1D0F;
            while (i < data.Length)
            {
                byte dataByte = data[i];
                // The mask keeps just the high byte even when crc is negative and the shift
                // sign-extends.
                short x = (short)((crc >> 8 ^ dataByte) & 0xFF);
                x = (short)(x ^ (x >> 4));
                crc = (short)((crc << 8) ^ (x << 12) ^ (x << 5) ^ x);
                i++;
            }
            return crc;
        }

        public static byte[] CalcCRC_CCITT(byte[] message)
        {
            ushort crc = 65535;
            // The last two bytes of the message are left out of the sum. A message shorter than
            // two bytes never enters the loop and yields FF FF.
            for (int i = 0; i < (message.Length - 2); i++)
            {
                crc = (ushort)(crc ^ message[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort lowBit = (ushort)(crc & 1);
                    crc = (ushort)((crc >> 1) & 0x7FFF);
                    if (1 == lowBit)
                    {
                        crc = (ushort)(crc ^ 0xA001);
                    }
                }
            }
            // The sum is returned low byte first: 0xABCD becomes { 0xCD, 0xAB }.
            return new byte[] { ((byte)(crc & 0xFF)), (byte)(crc >> 8) };
        }

        public static ushort CalcCRCFlash(byte[] data)
        {
            ushort crc = 65535;
            for (int i = 0; i < data.Length; i++)
            {
                byte dataByte = data[i];
                crc = (ushort)(crc ^ dataByte);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (ushort)((crc >> 1) ^ 1485);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                }
            }
            // Swaps the two bytes. The int shift keeps bits above 16, which the cast drops, so
            // 0x1234 becomes 0x3412.
            return (ushort)((crc << 8) + (crc >> 8));
        }
    }
}
