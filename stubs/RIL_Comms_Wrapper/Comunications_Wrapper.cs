// Stand-in for RIL_Comms_Wrapper.Comunications_Wrapper, the native framing library of the Aesthetix
// kernel link, which is not served. Only the members AesthetixKernelCommunications calls are here,
// written from how it calls them: a frame is one start byte (0xC0), a 32-byte header laid out like
// the first 32 bytes of AesthetixKernelCommunications.ROI_Packet, the payload, and a 4-byte CRC-32
// over header and payload. The decoder takes one byte per call and hands the decoded frame back in
// chunks through the caller's buffer. The wire format of the real library is not known; both ends of
// a link built with this stand-in agree with each other.

namespace RIL_Comms_Wrapper;

/// <summary>
/// Builds, decodes and parses the frames of the Aesthetix kernel's main socket.
/// </summary>
public static unsafe class Comunications_Wrapper
{
    /// <summary>
    /// Marks the start of a frame; bytes outside a frame, such as the spare bytes after a frame,
    /// are skipped until the next start byte.
    /// </summary>
    private const byte FrameStart = 0xC0;

    private const int HeaderSize = 32;

    private const int CrcSize = 4;

    /// <summary>
    /// Decoded bytes handed back per call, one less than the reported buffer size.
    /// </summary>
    private const int ChunkSize = 4096;

    private static readonly byte[] _chunk = new byte[ChunkSize];
    private static int _chunkCount;
    private static bool _inFrame;
    private static long _frameCount;
    private static uint _payloadLength;

    /// <summary>
    /// The decoder buffer size; callers allocate one byte less for the decoded output.
    /// </summary>
    public static int Get_Kiss_Buffer_Size() => ChunkSize + 1;

    /// <summary>
    /// Feeds the bytes at buffer into the decoder, one at a time. Returns 0 while the frame is
    /// incomplete. Returns -1 when the decoded chunk is full: the chunk is written to buffer and
    /// the current byte is not taken, so the caller feeds it again. Returns the total decoded frame
    /// length (header, payload and CRC) when the frame is complete, with the bytes decoded since
    /// the last full chunk written to buffer.
    /// </summary>
    public static int Decode_Message(byte* buffer, int length)
    {
        for (var i = 0; i < length; i++)
        {
            var value = buffer[i];

            if (!_inFrame)
            {
                if (value == FrameStart)
                {
                    _inFrame = true;
                    _chunkCount = 0;
                    _frameCount = 0;
                    _payloadLength = 0;
                }

                continue;
            }

            if (_chunkCount == ChunkSize)
            {
                CopyChunkTo(buffer);
                return -1;
            }

            _chunk[_chunkCount++] = value;

            // The first header field is the payload length, little-endian.
            if (_frameCount < 4)
            {
                _payloadLength |= (uint)value << (int)(8 * _frameCount);
            }

            _frameCount++;

            if (_frameCount == HeaderSize + (long)_payloadLength + CrcSize)
            {
                CopyChunkTo(buffer);
                _inFrame = false;
                return (int)_frameCount;
            }
        }

        return 0;
    }

    /// <summary>
    /// Fills the packet (an AesthetixKernelCommunications.ROI_Packet: the 32 header bytes, then the
    /// CRC) from a decoded frame of the given length. The address is the receiver's own packed
    /// address; it is not checked.
    /// </summary>
    public static void Parse_TCP_IP_Commands(byte* input, int address, void* packet, int length)
    {
        var target = (byte*)packet;
        Buffer.MemoryCopy(input, target, HeaderSize, HeaderSize);
        *(uint*)(target + HeaderSize) = ReadUInt32(input + length - CrcSize);
    }

    /// <summary>
    /// Builds a frame in place: data holds length payload bytes followed by at least 37 spare
    /// bytes. The payload is moved behind the start byte and header, and the CRC is appended.
    /// </summary>
    public static void Generate_Command(int address, int sequenceId, int command, int subtype, byte* data,
        int length)
    {
        var header = data + 1;
        Buffer.MemoryCopy(data, header + HeaderSize, length, length);

        data[0] = FrameStart;
        new Span<byte>(header, HeaderSize).Clear();
        WriteUInt32(header, (uint)length);
        WriteUInt32(header + 4, (uint)address);
        // sequenceID is a two-byte field
        header[12] = (byte)sequenceId;
        header[13] = (byte)(sequenceId >> 8);
        WriteUInt32(header + 16, (uint)command);
        WriteUInt32(header + 20, (uint)subtype);

        WriteUInt32(header + HeaderSize + length, Crc32(header, HeaderSize + length));
    }

    private static void CopyChunkTo(byte* buffer)
    {
        fixed (byte* chunk = _chunk)
        {
            Buffer.MemoryCopy(chunk, buffer, _chunkCount, _chunkCount);
        }

        _chunkCount = 0;
    }

    private static uint ReadUInt32(byte* source) =>
        (uint)(source[0] | source[1] << 8 | source[2] << 16 | source[3] << 24);

    private static void WriteUInt32(byte* target, uint value)
    {
        target[0] = (byte)value;
        target[1] = (byte)(value >> 8);
        target[2] = (byte)(value >> 16);
        target[3] = (byte)(value >> 24);
    }

    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320).
    /// </summary>
    private static uint Crc32(byte* data, int length)
    {
        var crc = 0xFFFFFFFFu;

        for (var i = 0; i < length; i++)
        {
            crc ^= data[i];

            for (var bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
        }

        return ~crc;
    }
}
