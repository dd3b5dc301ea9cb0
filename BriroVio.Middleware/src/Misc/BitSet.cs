using System;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// This class implements a vector of bits.Each component of the bit set has a <code>bool</code> value. 
    /// The bits of a <code>BitSet</code> are indexed by nonnegative integers. Individual
    /// indexed bits can be examined, set, or cleared. One <code>BitSet</code> may
    /// be used to modify the contents of another <code>BitSet</code>through
    /// logical bitwise operations.
    /// </summary>
    /// 
    public class BitSet : global::System.ICloneable
    {
        /* Used to shift left or right for a partial BitsPerWord */
        private const int AddressBitsPerWord = 6;
        /// <summary>
        /// 64 bits per ulong word; AddressBitsPerWord is log2 of this value.
        /// </summary>
        private const int BitsPerWord = 0x0040;
        /// <summary>
        /// Low six bits of a bit index select the bit within its word.
        /// </summary>
        private const int BitIndexMask = 0x003f;

        private const ulong WordMask = 0xffffffffffffffff;

        /// <summary>
        /// The internal field corresponding to the serialField "bits".
        /// </summary>
        ulong[] words;

        /// <summary>
        /// The number of words in use, the greatest set bit.
        /// </summary>
        int wordsInUse;

        /// <summary>
        /// Keeps BitSet from being trimmed when it is cloned.
        /// </summary>
        bool sizeIsSticky;


        /// <summary>
        /// Creates a new bit set. BitsPerWord bits in the set are initially false.
        /// </summary>
        /// 
        public BitSet()
        {
            // Starts with one word (64 bits) of storage and no words in use.
            InitWords(BitsPerWord);
            sizeIsSticky = false;
        }

        private void InitWords(int nbits)
        {
            // Example: nbits 64 gives WordIndex(63) + 1 = 1 word; nbits 65 gives 2.
            words = new ulong[WordIndex(nbits - 1) + 1];
        }

        /// <summary>
        /// Given a bit index, return word index containing it.
        /// </summary>
        /// <param name="bitIndex"></param>
        /// <returns></returns>
        private static int WordIndex(int bitIndex)
        {
            return bitIndex >> AddressBitsPerWord;
        }

        /// <summary>
        /// The BitSet Count...the number of Bits
        /// </summary>
        /// 
        public int Count
        {
            // Reports allocated capacity in bits, not the highest set bit or the number of set
            // bits.
            get { return words.Length * BitsPerWord; }
        }

        /// <summary>
        /// Returns the value of the bit with the specified index.
        /// </summary>
        /// <param name="bitIndex"></param>
        /// <returns></returns>
        public bool Get(int bitIndex)
        {
            if (bitIndex < 0)
            {
                throw new IndexOutOfRangeException("bitIndex < 0: " + bitIndex);
            }

            int wordIndex = WordIndex(bitIndex);

            // Indexes past wordsInUse read as false. A long shift uses only the low six bits of
            // the count, so 1L << bitIndex selects the bit within its word.
            return wordIndex < wordsInUse && ((long)words[wordIndex] & (1L << bitIndex)) != 0;
        }

        /// <summary>
        /// Inserts an index specified by a <code>bitIndex</code> into the bit set.The element
        /// is set to <code>true</code>.
        /// </summary>
        /// <param name="bitIndex"></param>
        /// <exception cref="IndexOutOfRangeException">
        /// If <code>bitIndex</code> is negative.
        /// </exception>
        /// 
        public void Set(int bitIndex)
        {
            if (bitIndex < 0)
            {
                throw new IndexOutOfRangeException("bitIndex < 0: " + bitIndex);
            }

            int wordIndex = WordIndex(bitIndex);

            // Grows storage and wordsInUse before the write so the index is valid; the bit being
            // set makes the top word non-zero again.
            ExpandTo(wordIndex);

            words[wordIndex] |= (1UL << bitIndex); // Restores invariants
        }

        /// <summary>
        /// Insert an element into the bitset with the <code>bool</code> value specified by
        /// the <code>value</code> argument index specified by a <code>bitIndex</code>.
        /// </summary>
        /// <param name="bitIndex"></param>
        /// <param name="value"></param>
        public void Set(int bitIndex, bool value)
        {
            if (value)
                Set(bitIndex);
            else
                Clear(bitIndex);
        }


        /// <summary>
        /// Sets the bit specified by the .NET index to <code>false</code>. 
        /// </summary>
        /// <param name="bitIndex"></param>
        /// <exception cref="IndexOutOfRangeException">if the specified index is negative.</exception>
        /// 
        public void Clear(int bitIndex)
        {
            int wordIndex = WordIndex(bitIndex);

            // Words at or above wordsInUse are already zero, so there is nothing to clear.
            if (wordIndex >= wordsInUse)
                return;

            words[wordIndex] &= ~(1UL << bitIndex);

            // Clearing may zero the top word, so wordsInUse has to shrink to keep the invariant.
            RecalculateWordsInUse();
        }

        /// <summary>
        /// Performs a logical <b>OR</b> of this bit set with the bit set
        /// argument. This bit set is modified so that a bit in it has the
        /// value <code>true</code> if and only if it either already
        /// had the value <code>true</code> or the corresponding bit in
        /// the bit set argument has the value <code>true</code>.
        /// </summary>
        /// <param name="set">a bit set.</param>
        /// 
        public void Or(BitSet set)
        {
            // OR with itself changes nothing, so it returns early.
            if (this == set)
                return;

            int wordsInCommon = Math.Min(wordsInUse, set.wordsInUse);

            if (wordsInUse < set.wordsInUse)
            {
                // Grows before the loop so the copy below has room; wordsInCommon was taken before
                // wordsInUse changed.
                EnsureCapacity(set.wordsInUse);
                wordsInUse = set.wordsInUse;
            }

            // Perform logical OR on words in common
            for (int i = 0; i < wordsInCommon; i++)
            {
                words[i] |= set.words[i];
            }


            // Copy any remaining words
            if (wordsInCommon < set.wordsInUse)
                Array.Copy(set.words, wordsInCommon, words, wordsInCommon, wordsInUse - wordsInCommon);
        }


        /// <summary>
        /// Performs a logical <b>AND</b> of this target bit set with the
        /// argument bit set. This bit set is modified so that each bit in it
        /// has the value <code>true</code> if and only if it both initially
        /// had the value <code>true</code> and the corresponding bit in the
        /// bit set argument also had the value <code>true</code>.
        /// </summary>
        /// <param name="set"></param>
        /// 
        public void And(BitSet set)
        {
            // AND with itself changes nothing, so it returns early.
            if (this == set)
                return;

            // Words past the argument's length AND with zero, so they are cleared first and the
            // loop only covers shared words.
            while (wordsInUse > set.wordsInUse)
                words[--wordsInUse] = 0;


            // Perform logical AND on words in common
            for (int i = 0; i < wordsInUse; i++)
            {
                words[i] &= set.words[i];
            }

            // The AND may leave high words zero.
            RecalculateWordsInUse();
        }

        /// <summary>
        /// Accepts the empty range fromIndex == toIndex; rejects negative indexes and reversed
        /// ranges.
        /// </summary>
        private static void CheckRange(int fromIndex, int toIndex)
        {
            if (fromIndex < 0)
                throw new IndexOutOfRangeException("fromIndex < 0: " + fromIndex);

            if (toIndex < 0)
                throw new IndexOutOfRangeException("toIndex < 0: " + toIndex);

            if (fromIndex > toIndex)
                throw new IndexOutOfRangeException("fromIndex: " + fromIndex + " > toIndex: " + toIndex);
        }

        /// <summary>
        /// Ensures that the BitSet can hold enough words.
        /// </summary>
        /// <param name="wordIndex">the index of the word in which the desired bit is to be stored.</param>
        /// 
        private void ExpandTo(int wordIndex)
        {
            // The word count is one more than the index; the array only grows here, it never
            // shrinks.
            int wordsRequired = wordIndex + 1;
            if (wordsInUse < wordsRequired)
            {
                EnsureCapacity(wordsRequired);
                wordsInUse = wordsRequired;
            }
        }

        /// <summary>
        /// Sets each bit from the specified <code>fromIndex</code> to (<code>toIndex</code> -1) to the
        /// complement of its current value.
        /// </summary>
        /// <param name="fromIndex">index of the first bit to flip.</param>
        /// <param name="toIndex">index after the last bit to flip.</param>
        /// <exception cref="IndexOutOfRangeException">if <code>fromIndex</code> or <code>toIndex</code> is negative, or fromIndex is larger than toIndex.</exception>
        /// 
        public void Flip(int fromIndex, int toIndex)
        {
            CheckRange(fromIndex, toIndex);

            if (fromIndex == toIndex)
                return;

            int startWordIndex = WordIndex(fromIndex);
            // toIndex is exclusive, so the last affected word holds toIndex - 1.
            int endWordIndex = WordIndex(toIndex - 1);
            ExpandTo(endWordIndex);

            // The ulong shift uses only the low six bits of fromIndex, which keeps bits from
            // fromIndex within its word upward.
            ulong firstWordMask = WordMask << fromIndex;
            // Shifting by -toIndex uses (64 - toIndex % 64) % 64, which keeps bits below toIndex
            // within its word. Example: toIndex 70 shifts by 58, keeping bits 0 through 5.
            ulong lastWordMask = WordMask >> -toIndex;

            if (startWordIndex == endWordIndex)
            {
                // One word
                words[startWordIndex] ^= (firstWordMask & lastWordMask);
            }
            else
            {
                // First word
                words[startWordIndex] ^= firstWordMask;

                // Full words
                for (int i = startWordIndex + 1; i < endWordIndex; i++)
                {
                    words[i] ^= WordMask;
                }

                // Last word
                words[endWordIndex] ^= lastWordMask;
            }

            // Flipping can clear the top words, so wordsInUse is recomputed.
            RecalculateWordsInUse();
        }


        /// <summary>
        /// Attempts to reduce internal storage used for the bits.
        /// </summary>
        /// 
        private void TrimToSize()
        {
            // Shrinks the array to exactly wordsInUse words; this can leave zero words of storage.
            if (wordsInUse != words.Length)
            {
                ulong[] newWords = new ulong[wordsInUse];
                Array.Copy(words, 0, newWords, 0, Math.Min(words.Length, wordsInUse));
                words = newWords;
            }
        }


        /// <summary>
        /// Recalculates wordsInUse
        /// </summary>
        /// 
        private void RecalculateWordsInUse()
        {
            // Traverse the bitset until a used word is found
            int i;
            // Scans down from the old top for the highest non-zero word; all-zero storage gives 0.
            for (i = wordsInUse - 1; i >= 0; i--)
            {
                if (words[i] != 0)
                    break;
            }

            wordsInUse = i + 1; // The new size is one more, the index
        }

        /// <summary>
        /// Ensures that the BitSet can accommodate a given wordIndex, 
        /// temporarily violating the invariants.
        /// The caller must restore the invariants before returning to the user.
        /// </summary>
        /// <param name="wordsRequired">the word index that may be accommodated.</param>
        /// 
        void EnsureCapacity(int wordsRequired)
        {
            // Grows to at least double the current size so repeated Set calls cost amortized
            // constant time.
            if (words.Length < wordsRequired)
            {
                // Allocate larger of doubled size or required size.
                int request = Math.Max(2 * words.Length, wordsRequired);

                ulong[] newWords = new ulong[request];
                Array.Copy(words, 0, newWords, 0, Math.Min(words.Length, request));
                words = newWords;
                sizeIsSticky = false;
            }
        }


        /// <summary>
        /// Clear out the whole BitSet...
        /// </summary>
        /// 
        public void Clear()
        {
            // Zeroes only words in use; the allocated storage is kept.
            while (wordsInUse > 0)
                words[--wordsInUse] = 0;
        }


        /// <summary>
        /// Cloning this BitSet I hope producing an exact clone.
        /// </summary>
        /// <returns></returns>
        /// 
        public object Clone()
        {
            // Trims the source before copying so the clone carries no unused capacity.
            if (!sizeIsSticky)
                TrimToSize();

            BitSet result = (BitSet)this.MemberwiseClone();
            // MemberwiseClone would share the array, so the words are copied separately to make
            // the clone independent.
            result.words = (ulong[])words.Clone();

            return result;
        }

        /// <summary>
        /// String representation of this BitSet.
        /// </summary>
        /// <returns></returns>
        /// 
        public override String ToString()
        {
            // For large sets the count of set bits is used as the size estimate, instead of every
            // possible bit.
            int numBits = (wordsInUse > 128) ? Cardinality() : wordsInUse * BitsPerWord;

            // Hope this has enough capacity
            global::System.Text.StringBuilder b = new global::System.Text.StringBuilder(6 * numBits + 2);


            b.Append('{');

            int i = NextSetBit(0);
            if (i != -1)
            {
                b.Append(i);
                i = NextSetBit(i + 1);
                // Walks each run of set bits up to the next clear bit, then jumps to the next set
                // bit.
                for (; i >= 0; i = NextSetBit(i + 1))
                {
                    int endOfRun = NextClearBit(i);
                    do
                    {
                        b.Append(", ").Append(i);
                    } while (++i < endOfRun);
                }
            }
            b.Append('}');

            return b.ToString();
        }

        /// <summary>
        /// Returns the number of bits set to <code>true</code> in this bit set.
        /// </summary>
        /// <returns></returns>
        /// 
        private int Cardinality()
        {
            int sum = 0;

            for (int i = 0; i < wordsInUse; i++)
                sum += BitCount(words[i]);

            return sum;
        }

        /// <summary>
        /// Returns the index of the first bit that is set <code>false</code>
        /// that occurs on or after the specified starting index. If no such
        /// bit exists within the words in use then the first index past them is returned.
        /// To iterate over the <code>0</code> bits of a <code>BitSet</code>, use the following loop:
        /// <pre>
        ///  for (int i = bs.NextClearBit(0); i >= 0; i = bs.NextClearBit(i+1)) 
        ///  {
        ///    // operate on bit
        ///  }
        /// </pre>
        /// </summary>
        /// <param name="fromIndex">the index to start checking from (inclusive).</param>
        /// <returns>the index of the next clear bit.</returns>
        /// <exception cref="IndexOutOfRangeException">if the specified index is negative.</exception>
        /// 
        private int NextClearBit(int fromIndex)
        {
            if (fromIndex < 0)
                throw new IndexOutOfRangeException("fromIndex < 0: " + fromIndex);

            int u = WordIndex(fromIndex);
            // Past the words in use every bit is clear, so the start index itself is returned.
            if (u >= wordsInUse)
                return fromIndex;

            // Inverts the word so clear bits become ones, and masks off bits below fromIndex
            // within the word.
            ulong word = ~words[u] & (WordMask << fromIndex);

            while (true)
            {
                if (word != 0)
                    return (u * BitsPerWord) + NumberOfTrailingZeros(word);
                if (++u == wordsInUse)
                    return wordsInUse * BitsPerWord;
                word = ~words[u];
            }
        }


        /// <summary>
        /// Returns the index of the first bit that is set <code>true</code>
        /// that occurs on or after the specified starting index. If no such
        /// bit exists then -1 is returned.
        /// To iterate over the <code>true</code> bits in a <code>BitSet</code>, use the following loop:
        /// <pre>
        ///  for (int i = bs.nextSetBit(0); i >= 0; i = bs.nextSetBit(i+1)) 
        ///  {
        ///	   // operate on bit
        ///  }
        /// </pre>
        /// </summary>
        /// <param name="fromIndex">The index to start checking from (inclusive).</param>
        /// <returns>The index of the next set bit.</returns>
        /// <exception cref="IndexOutOfRangeException">if the specified index is negative.</exception>
        /// 
        private int NextSetBit(int fromIndex)
        {
            if (fromIndex < 0)
                throw new IndexOutOfRangeException("fromIndex < 0: " + fromIndex);

            int u = WordIndex(fromIndex);
            if (u >= wordsInUse)
                return -1;

            // Masks off bits below fromIndex within the starting word.
            ulong word = words[u] & (WordMask << fromIndex);

            while (true)
            {
                if (word != 0)
                    return (u * BitsPerWord) + NumberOfTrailingZeros(word);
                if (++u == wordsInUse)
                    return -1;
                word = words[u];
            }
        }

        /// <summary>
        /// Taken from Sun's Int64 class for 1.5 JDK
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private static int NumberOfTrailingZeros(ulong i)
        {
            // An all-zero word has 64 trailing zeros.
            if (i == 0)
                return BitsPerWord;

            int x, y;
            // Binary search for the lowest set bit: n starts at 63 and drops by 32, 16, 8, 4, 2
            // when the lower half holds a set bit.
            int n = BitIndexMask;
            y = (int)i;
            if (y != 0)
            {
                n -= 32;
                x = y;
            }
            else
            {
                x = (int)(i >> 32);
            }

            y = x << 16;
            if (y != 0)
            {
                n = n - 16;
                x = y;
            }

            y = x << 8;
            if (y != 0)
            {
                n = n - 8;
                x = y;
            }

            y = x << 4;
            if (y != 0)
            {
                n = n - 4;
                x = y;
            }

            y = x << 2;
            if (y != 0)
            {
                n = n - 2;
                x = y;
            }

            // The last step checks the final candidate bit. Example: i = 8 gives 3.
            return (int)(n - ((uint)(x << 1) >> 31));
        }

        /// <summary>
        /// Computes the Hamming weight of a number. 
        /// Tis function taken from Sun JDK 1.5 Int64 class.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private static int BitCount(ulong i)
        {
            // Counts bits in parallel in 2-, 4- and 8-bit groups, then adds the bytes together;
            // the result is at most 64, so 0x7f is enough to mask it.
            i -= ((i >> 1) & 0x5555555555555555);
            i = (i & 0x3333333333333333) + ((i >> 2) & 0x3333333333333333);
            i = (i + (i >> 4)) & 0x0f0f0f0f0f0f0f0f;
            i += (i >> 8);
            i += (i >> 16);
            i += (i >> 32);
            return (int)i & 0x7f;
        }
    }
}
