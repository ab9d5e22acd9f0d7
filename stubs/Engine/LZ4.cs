// Stand-in for the lz4net library's LZ4.LZ4Codec Wrap/Unwrap, handing on to K4os.Compression.LZ4.
// Wrapped layout: [uint32 LE original length][uint32 LE payload length][payload]; the payload is the raw input
// when compressing would not make it shorter, otherwise an LZ4 block.
using System;
using System.Buffers.Binary;
using K4 = K4os.Compression.LZ4;

namespace LZ4
{
    public static class LZ4Codec
    {
        public static byte[] Wrap(byte[] inputBuffer, int inputOffset = 0, int inputLength = int.MaxValue)
        {
            inputLength = Math.Min(inputLength, inputBuffer.Length - inputOffset);
            var output = new byte[8 + K4.LZ4Codec.MaximumOutputSize(inputLength)];
            int packed = K4.LZ4Codec.Encode(inputBuffer, inputOffset, inputLength, output, 8, output.Length - 8);
            if (packed <= 0 || packed >= inputLength)
            {
                packed = inputLength;
                Buffer.BlockCopy(inputBuffer, inputOffset, output, 8, inputLength);
            }
            BinaryPrimitives.WriteInt32LittleEndian(output.AsSpan(0), inputLength);
            BinaryPrimitives.WriteInt32LittleEndian(output.AsSpan(4), packed);
            Array.Resize(ref output, 8 + packed);
            return output;
        }

        public static byte[] Unwrap(byte[] inputBuffer, int inputOffset = 0)
        {
            int length = BinaryPrimitives.ReadInt32LittleEndian(inputBuffer.AsSpan(inputOffset));
            int packed = BinaryPrimitives.ReadInt32LittleEndian(inputBuffer.AsSpan(inputOffset + 4));
            var output = new byte[length];
            if (packed >= length) Buffer.BlockCopy(inputBuffer, inputOffset + 8, output, 0, length);
            else if (K4.LZ4Codec.Decode(inputBuffer, inputOffset + 8, packed, output, 0, length) != length)
                throw new ArgumentException("LZ4 block is corrupt");
            return output;
        }
    }
}
