namespace Assets.Scripts.System.Security
{
    /// <summary>
    /// Writes values into a byte buffer at an offset and reads them back: a bool as one byte, an
    /// int as four bytes, lowest first. Each write returns the next free offset.
    /// </summary>
    public static class JEDataSerialization
    {
        public static int Serialize(byte[] buffer, int offset, bool value)
        {
            buffer[offset] = (byte)(value ? 1 : 0);
            return offset + 1;
        }

        public static int Serialize(byte[] buffer, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
                buffer[offset + i] = (byte)(value >> (8 * i));
            return offset + 4;
        }

        public static bool DeserializeBool(byte[] buffer, ref int offset)
        {
            return buffer[offset++] != 0;
        }

        public static int DeserializeInt(byte[] buffer, ref int offset)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
                value |= buffer[offset + i] << (8 * i);
            offset += 4;
            return value;
        }
    }
}
