/// <summary>
/// Computes the standard reflected CRC-32 (polynomial 0xEDB88320, as used by zip) by building a
/// 256-entry lookup table once in the constructor, which Compute then uses to fold in one byte at a
/// time.
/// </summary>
public class CRC32
{
    private uint[] table;

    public CRC32()
    {
        table = InitializeTable();
    }

    public uint Compute(byte[] buffer)
    {
        return CalculateCRC(buffer);
    }

    private uint[] InitializeTable()
    {
        uint[] table = new uint[256];

        for (int i = 0; i < 256; i++)
        {
            uint entry = (uint)i;

            for (int j = 0; j < 8; j++)
            {
                if ((entry & 1) == 1)
                    entry = (entry >> 1) ^ 0xEDB88320;
                else
                    entry = entry >> 1;
            }

            table[i] = entry;
        }
        return table;
    }

    private uint CalculateCRC(byte[] buffer)
    {
        uint crc = 0xFFFFFFFF;

        for (int i = 0; i < buffer.Length; i++)
        {
            crc = (crc >> 8) ^ table[buffer[i] ^ (crc & 0xFF)];
        }

        // With the 0xFFFFFFFF start value, this inversion makes an empty array give 0.
        return ~crc;
    }
}
