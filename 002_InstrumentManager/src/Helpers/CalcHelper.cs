namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Класс для расчета контрольных сумм CRC16, CRC_CCITT, CRC_Flash
    /// </summary>
    public sealed class CalcHelper
    {
        public static short CalcCRC16(byte[] data)
        {
            byte[] array = data;
            int i = 0;
            // An empty array returns this seed unchanged.
            short num2 = 0x1D0F;
            while (i < array.Length)
            {
                byte num3 = array[i];
                // The mask keeps just the high byte even when num2 is negative and the shift
                // sign-extends.
                short num4 = (short)((num2 >> 8 ^ num3) & 0xFF);
                num4 = (short)(num4 ^ (num4 >> 4));
                num2 = (short)((num2 << 8) ^ (int)(num4 << 12) ^ (int)(num4 << 5) ^ num4);
                i++;
            }
            return num2;
        }

        public static byte[] CalcCRC_CCITT(byte[] message)
        {
            ushort num = 65535;
            // Stops two bytes short so the trailing checksum field is left out; a message of two
            // bytes or fewer returns 0xFF, 0xFF.
            for (int i = 0; i < (message.Length - 2); i++)
            {
                num = (ushort)(num ^ message[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort num3 = (ushort)(num & 1);
                    num = (ushort)((num >> 1) & 0x7FFF);
                    if (1 == num3)
                    {
                        num = (ushort)(num ^ 0xA001);
                    }
                }
            }
            // Low byte first.
            return new byte[] { ((byte)(num & 0xFF)), (byte)(num >> 8) };
        }

        public static ushort CalcCRCFlash(byte[] data)
        {
            ushort num = 65535;
            byte[] buffer = data;
            for (int i = 0; i < buffer.Length; i++)
            {
                byte num3 = buffer[i];
                num = (ushort)(num ^ num3);
                for (int j = 0; j < 8; j++)
                {
                    if ((num & 1) == 1)
                    {
                        num = (ushort)((num >> 1) ^ 1485);
                    }
                    else
                    {
                        num = (ushort)(num >> 1);
                    }
                }
            }
            // Swaps the two bytes, so 0x1234 becomes 0x3412; the cast drops bits shifted past 16.
            return (ushort)((num << 8) + (num >> 8));
        }
    }
}
