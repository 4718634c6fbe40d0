namespace CppUtil
{
    // Standard CRC-32: reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF.
    class Crc32
    {
        public unsafe uint CalcCrc32(byte* data, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
