/*
 * Compresses and expands byte buffers in an LZ-style format that mixes literal bytes, run-length
 * codes and back-references of up to 4098 bytes. Items are grouped under 16-bit little-endian
 * control words. Each bit, read from the high bit down, says whether the next item is a literal
 * byte (0) or a command (1). The high nibble of a command's first byte picks its kind: 0 is a
 * short run, 1 a long run, 2 a long back-reference, and 3 to 15 a short back-reference whose
 * length is that nibble. Compress keeps a per-instance hash table of recent positions, and
 * Decompress keeps no state.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Compressors
{
    public class RdcCompressor : ICompressor
    {
        /// <summary>
        /// Must stay a power of two because Compress masks hash keys with HashLen - 1, giving
        /// 12-bit slot indexes.
        /// </summary>
        const int HashLen = 4096;

        public const String CompressorId = "Rdc";

        private int[] hashTable = new int[HashLen];
        /// <summary>
        /// Stays all zero and is copied over hashTable at the start of each Compress call, so
        /// positions from an earlier input are not offered as matches.
        /// </summary>
        private int[] zeroHashTable = new int[HashLen];

        /// <summary>
        /// Decodes one item at a time and checks reads against the remaining source and writes
        /// against the remaining destination. It returns InvalidFormat for truncated input or
        /// references before destinationOffset, and BufferOverflow when output would pass
        /// destinationLength. decompressedLength is set only on success.
        /// </summary>
        public StatusCode Decompress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int decompressedLength)
        {
            ushort flag = 0, flagmask = 0;
            int sourceIndex = sourceOffset;
            int destinationIndex = destinationOffset;
            ushort copyflag, copylen, offset;
            int bytesRemainingInSource = sourceLength;
            int bytesRemainingInDestination = destinationLength;

            while (bytesRemainingInSource > 0)
            {
                // flagmask starts at 0, so the first shift also yields 0 and forces a control word
                // to be read before the first item. After 16 items the mask shifts out and the
                // next word is loaded.
                if ((flagmask >>= 1) == 0)
                {
                    if (bytesRemainingInSource < 2)
                    {
                        return StatusCode.StatusCodeInvalidFormat;
                    }
                    bytesRemainingInSource -= 2;
                    flag = MessageHandler.ReadLittleEndianToUShort(source, sourceIndex);
                    sourceIndex += 2;
                    flagmask = 0x8000;
                }

                if ((flag & flagmask) == 0)
                {
                    if (bytesRemainingInSource-- == 0)
                    {
                        return StatusCode.StatusCodeInvalidFormat;
                    }
                    if (bytesRemainingInDestination-- == 0)
                    {
                        return StatusCode.StatusCodeBufferOverflow;
                    }
                    destination[destinationIndex++] = source[sourceIndex++];
                    continue;
                }

                if (bytesRemainingInSource-- == 0)
                {
                    return StatusCode.StatusCodeInvalidFormat;
                }
                copyflag = (ushort)((source[sourceIndex] >> 4) & 0xf);
                copylen = (ushort)(source[sourceIndex++] & 0xf);
                switch (copyflag)
                {
                    // Short run: the low nibble plus 3 gives 3 to 18 copies of the next byte, so
                    // 0x02 followed by a value byte expands to five copies of it.
                    case 0:
                        copylen += 0x03;
                        if (bytesRemainingInSource-- == 0)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        if (bytesRemainingInDestination < copylen)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        else
                        {
                            bytesRemainingInDestination -= copylen;
                        }
                        for (int j = 0; j < copylen; j++)
                        {
                            destination[destinationIndex + j] = source[sourceIndex];
                        }
                        sourceIndex++;
                        destinationIndex += copylen;
                        break;
                    // Long run: the low nibble plus the next byte shifted left by 4, plus 19,
                    // gives 19 to 4114 copies. Bytes 0x11 0x05 and a value byte give 1 + 80 + 19 =
                    // 100 copies.
                    case 1:
                        copylen = (ushort)(copylen + (source[sourceIndex++] << 4));
                        copylen += 0x13;
                        if (bytesRemainingInSource < 2)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        bytesRemainingInSource -= 2;
                        if (bytesRemainingInDestination < copylen)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        else
                        {
                            bytesRemainingInDestination -= copylen;
                        }
                        for (int j = 0; j < copylen; j++)
                        {
                            destination[destinationIndex + j] = source[sourceIndex];
                        }
                        sourceIndex++;
                        destinationIndex += copylen;
                        break;
                    // Long back-reference: the offset is the low nibble plus 3 plus the next byte
                    // shifted left by 4 (3 to 4098). The third byte plus 16 gives a length of 16
                    // to 271.
                    case 2:
                        offset = (ushort)(copylen + 3);
                        offset = (ushort)(offset + (source[sourceIndex++] << 4));
                        copylen = (ushort)(0xff & source[sourceIndex++]);
                        copylen += 0x10;
                        if (bytesRemainingInSource < 2)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        bytesRemainingInSource -= 2;
                        if (bytesRemainingInDestination < copylen)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        else
                        {
                            bytesRemainingInDestination -= copylen;
                        }
                        // The offset counts back from the current output position. A reference
                        // that reaches before destinationOffset cannot point at decoded data and
                        // is rejected.
                        if (destinationIndex - offset < destinationOffset)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        else
                        {
                            // Copying forward one byte at a time means an offset shorter than the
                            // length repeats the bytes just written.
                            for (int j = 0; j < copylen; j++)
                            {
                                destination[destinationIndex + j] = destination[destinationIndex - offset + j];
                            }
                        }
                        destinationIndex += copylen;
                        break;
                    // Short back-reference: the high nibble itself (3 to 15) is the length, and
                    // the offset is built as in case 2. Bytes 0x51 0x01 copy 5 bytes from 1 + 3 +
                    // 16 = 20 bytes back.
                    default:
                        if (bytesRemainingInSource-- == 0)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        if (bytesRemainingInDestination < copyflag)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        else
                        {
                            bytesRemainingInDestination -= copyflag;
                        }
                        offset = (ushort)(copylen + 3);
                        offset = (ushort)(offset + (source[sourceIndex++] << 4));
                        if (destinationIndex - offset < destinationOffset)
                        {
                            return StatusCode.StatusCodeInvalidFormat;
                        }
                        else
                        {
                            for (int j = 0; j < copyflag; j++)
                            {
                                destination[destinationIndex + j] = destination[destinationIndex - offset + j];
                            }
                        }
                        destinationIndex += copyflag;
                        break;
                }
            }
            // Unused low bits in the last control word are never read, because the loop ends when
            // the source runs out.
            decompressedLength = destinationIndex - destinationOffset;
            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Produces the format Decompress reads and returns BufferOverflow as soon as a control
        /// word or item would not fit in destinationLength. An empty source yields zero output
        /// bytes, not even a control word.
        /// </summary>
        public StatusCode Compress(byte[] destination, int destinationOffset, int destinationLength, byte[] source, int sourceOffset, int sourceLength, ref int compressedLength)
        {
            if (sourceLength == 0)
            {
                compressedLength = 0;
                return StatusCode.StatusCodeSuccess;
            }
            int sourceIndex = sourceOffset;
            int sourceEndPlus1 = sourceIndex + sourceLength;

            int currentLiteralBlockStart, foundLocation, foundSize, foundOffset;
            byte ch;
            ushort key;
            int currentControlWordLocation = destinationOffset;
            ushort controlWord = 0;
            ushort bitCount = 0;
            int destinationIndex;
            ushort mask = (HashLen - 1);

            int bytesRemainingInDestination = destinationLength;
            destinationIndex = destinationOffset;
            // Reserves two bytes for the first control word, which is filled in once its bits are
            // known.
            if (bytesRemainingInDestination < 2)
            {
                return StatusCode.StatusCodeBufferOverflow;
            }
            bytesRemainingInDestination -= 2;
            destinationIndex += 2;

            Array.Copy(zeroHashTable, 0, hashTable, 0, hashTable.Length);

            while (sourceIndex < sourceEndPlus1)
            {
                // bitCount counts the items under the current control word. On the 17th item the
                // finished word is written to its reserved slot and two new bytes are reserved for
                // the next one.
                if (bitCount++ == 16)
                {
                    MessageHandler.WriteLittleEndianFromUShort(controlWord, destination, currentControlWordLocation);
                    bitCount = 1;
                    if (bytesRemainingInDestination < 2)
                    {
                        return StatusCode.StatusCodeBufferOverflow;
                    }
                    bytesRemainingInDestination -= 2;
                    currentControlWordLocation = destinationIndex;
                    destinationIndex += 2;
                }

                currentLiteralBlockStart = sourceIndex;

                // First measures a run of the same byte starting here, capped at 0x1012 (4114)
                // bytes, the most a long run code can express.
                ch = source[sourceIndex++];
                while (sourceIndex < sourceEndPlus1)
                {
                    if (source[sourceIndex] != ch || sourceIndex - currentLiteralBlockStart >= 0x1012)
                    {
                        break;
                    }
                    sourceIndex++;
                }
                foundSize = sourceIndex - currentLiteralBlockStart;

                if (foundSize > 2)
                {
                    // Runs of 3 to 18 take the two-byte short form. Longer runs store the length
                    // minus 19 in a nibble and a byte, so a run of 100 stores 81 as 0x11 0x05
                    // before the value byte.
                    if (foundSize <= 0x12)
                    {
                        if (bytesRemainingInDestination < 2)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        bytesRemainingInDestination -= 2;
                        destination[destinationIndex++] = (byte)(foundSize - 3);
                        destination[destinationIndex++] = ch;
                    }
                    else
                    {
                        if (bytesRemainingInDestination < 3)
                        {
                            return StatusCode.StatusCodeBufferOverflow;
                        }
                        bytesRemainingInDestination -= 3;
                        foundSize -= 0x13;
                        destination[destinationIndex++] = (byte)(0x10 + (foundSize & 0xf));
                        destination[destinationIndex++] = (byte)(foundSize >> 4);
                        destination[destinationIndex++] = ch;
                    }
                    // A set bit marks a command. Bits are shifted in from the right, so the first
                    // item of a word ends up in its high bit.
                    controlWord = (ushort)((controlWord << 1) | 1);
                    continue;
                }
                else
                {
                    // Runs shorter than three are not encoded, so scanning restarts at the block
                    // start to try a back-reference instead.
                    sourceIndex = currentLiteralBlockStart;

                    if (sourceEndPlus1 - sourceIndex > 2)
                    {
                        // Hashes the next 3 bytes into a 12-bit key. A stale or empty slot (0) is
                        // screened out by the input start, the offset limit and the byte-by-byte
                        // comparison.
                        key = (ushort)(((((source[sourceIndex] & 15) << 8) | source[sourceIndex + 1]) ^ ((source[sourceIndex] >> 4) | (source[sourceIndex + 2] << 4))) & mask);
                        foundLocation = hashTable[key];
                        // The slot is overwritten before the old value is checked, so each hash
                        // keeps only its most recent position, and only positions where a search
                        // starts are recorded.
                        hashTable[key] = sourceIndex;
                        foundOffset = sourceIndex - foundLocation;
                        // 4098 is the farthest distance a command can encode, because offsets are
                        // stored minus 3 in 12 bits.
                        if (foundOffset <= 4098 && foundLocation >= sourceOffset)
                        {
                            while (sourceIndex < sourceEndPlus1)
                            {
                                // The match stops before its source reaches the current block
                                // start, so a reference never overlaps the bytes it produces. It
                                // is also capped at 0x10f (271), the long-reference maximum.
                                if (foundLocation >= currentLiteralBlockStart || source[foundLocation] != source[sourceIndex] || sourceIndex - currentLiteralBlockStart >= 0x10f)
                                {
                                    break;
                                }
                                sourceIndex++;
                                foundLocation++;
                            }

                            foundSize = sourceIndex - currentLiteralBlockStart;
                            if (foundSize > 2)
                            {
                                // The stored offset is the distance minus 3. Emitted matches are
                                // at least 3 back: a distance of 1 would already have been taken
                                // as a run, and a distance of 2 stops after two bytes.
                                foundOffset -= 3;
                                // Lengths 3 to 15 go in the high nibble of a two-byte short
                                // reference. Lengths 16 to 271 use the three-byte kind-2 form with
                                // the length minus 16, so length 20 at distance 100 gives 0x21
                                // 0x06 0x04.
                                if (foundSize <= 0xf)
                                {
                                    if (bytesRemainingInDestination < 2)
                                    {
                                        return StatusCode.StatusCodeBufferOverflow;
                                    }
                                    bytesRemainingInDestination -= 2;
                                    destination[destinationIndex++] = (byte)((foundSize << 4) + (foundOffset & 0xf));
                                    destination[destinationIndex++] = (byte)(foundOffset >> 4);
                                }
                                else
                                {
                                    if (bytesRemainingInDestination < 3)
                                    {
                                        return StatusCode.StatusCodeBufferOverflow;
                                    }
                                    bytesRemainingInDestination -= 3;
                                    destination[destinationIndex++] = (byte)(0x20 + (foundOffset & 0xf));
                                    destination[destinationIndex++] = (byte)(foundOffset >> 4);
                                    destination[destinationIndex++] = (byte)(foundSize - 0x10);
                                }

                                controlWord = (ushort)((controlWord << 1) | 1);
                                continue;
                            }
                        }
                    }
                    // A plain literal writes one byte and a 0 bit in the control word, and the
                    // scan advances by just one source byte.
                    if (bytesRemainingInDestination-- == 0)
                    {
                        return StatusCode.StatusCodeBufferOverflow;
                    }
                    destination[destinationIndex++] = ch;
                    sourceIndex = ++currentLiteralBlockStart;
                    controlWord = (ushort)(controlWord << 1);
                    continue;
                }
            }
            // Left-aligns the bits of the last, possibly partial, control word so its first item
            // sits in bit 15 as Decompress expects. With 5 items the bits shift left by 11.
            controlWord = (ushort)(controlWord << (16 - bitCount));
            MessageHandler.WriteLittleEndianFromUShort(controlWord, destination, currentControlWordLocation);
            compressedLength = destinationIndex - destinationOffset;
            return StatusCode.StatusCodeSuccess;
        }
    }
}
