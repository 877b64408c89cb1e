namespace ZALVATIA {
    using System;

    /// <summary>
    /// Each 4-byte group, read big-endian, becomes 5 alphabet characters. The least significant
    /// base-85 digit is written first. A trailing partial group is written with only as many digits
    /// as its value needs, followed by padChar bytes.
    /// </summary>
    public static class Base85 {

        /// <summary>
        /// 85^4 = 52200625, the weight of the last character in each 5-character group.
        /// </summary>
        public const uint Place0Value = 85 * 85 * 85 * 85;
        public const uint Place1Value = 85 * 85 * 85;
        public const uint Place2Value = 85 * 85;
        public const uint Place3Value = 85;
        public const uint Place4Value = 1;

        private static byte[] chars = null;
        private static byte pad;

        private static string charsString = "!$()*,-./0123456789:=?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[<]^_`abcdefghijklmnopqrstuvwxyz{|}~";

        /// <summary>
        /// padChar is a single character and must not be a char in <see cref="charsString"/>.
        /// </summary>
        private static string padChar = ">";

        /// <summary>
        /// Builds the byte lookup once, on first use. Every public entry point calls this before
        /// touching chars or pad.
        /// </summary>
        private static void Init()
        {
            if (chars != null)
                return;

            uint len = (uint)charsString.Length;

            chars = new byte[len];
            for (int i = 0; i < len; i++)
            {
                chars[i] = (byte) charsString[i];
            }

            pad = (byte) padChar[0];
        }

        public static byte[] Encode(byte[] src)
        {
            Init();

            uint numBytes = (uint)src.Length;                              // Number of bytes
            uint remainderBytes = numBytes % 4;                            //Number of remainder bytes (0-3)
            uint numPasses = numBytes / 4;                                 //Number of encoding passes

            uint dstSize = numPasses * 5;                                    //Size of encoded bytes
            // A partial group reserves a full 5 bytes here. Unused digits are subtracted below and
            // the array is trimmed at the end.
            if (remainderBytes > 0) dstSize += 5;     //Add extra bytes for remainder bytes, since Base85 encorption may yield 5 bytes when remainders are present.

            byte[] dst = new byte[dstSize];

            uint si = 0; //Source start index
            uint di = 0; //Destination start index

            for (uint n = 0; n < numPasses; n++)
            {
                EncodeUInt(GetUint32(src, si), dst, di);

                si += 4;
                di += 5;
            }

            //If we've processed all the initial bytes, return as is.
            if (si == numBytes)
                return dst;



            uint val = 0;         //The value for the remaining bytes

            // The leftover 1–3 bytes are read big-endian into the low end of val. For example,
            // bytes 0x01 0x02 give val = 0x0102 = 258.
            switch (remainderBytes)
            {
                default:
                    {
                        throw new OverflowException();
                    }

                case 1:
                    {
                        val = src[si];
                        break;
                    }

                case 2:
                    {
                        val = src[si];
                        val <<= 8;
                        val |= src[si + 1];
                        break;
                    }

                case 3:
                    {
                        val = src[si];
                        val <<= 8;
                        val |= src[si + 1];
                        val <<= 8;
                        val |= src[si + 2];
                        break;
                    }
            }


            //Once computed, that value determines how many bytes (out of five in total) we will actually encode. The rest is just
            //throw away padding data.

            if(val >= Place0Value)
            {
                // The digit count follows val's magnitude, not the number of leftover bytes. For
                // example, val = 258 is at least 85 but below 7225, so it takes two digits:
                // Encode3 and Encode4.
                Encode0(ref val, dst, di);
                Encode1(ref val, dst, di);
                Encode2(ref val, dst, di);
                Encode3(ref val, dst, di);
                Encode4(ref val, dst, di);
            }
            else if (val >= Place1Value)
            {
                Encode1(ref val, dst, di);
                Encode2(ref val, dst, di);
                Encode3(ref val, dst, di);
                Encode4(ref val, dst, di);

                dstSize -=1 ;   //Reduce the number of used bytes by 1, so that array is correctly sized when trimmed later.
            }
            else if (val >= Place2Value)
            {
                Encode2(ref val, dst, di);
                Encode3(ref val, dst, di);
                Encode4(ref val, dst, di);

                dstSize -= 2;//Reduce the number of used bytes by 2, so that array is correctly sized when trimmed later.
            }
            else if (val >= Place3Value)
            {
                Encode3(ref val, dst, di);
                Encode4(ref val, dst, di);

                dstSize -= 3;//Reduce the number of used bytes by 3, so that array is correctly sized when trimmed later.
            }
            else 
            {
                Encode4(ref val, dst, di);

                dstSize -= 4;//Reduce the number of used bytes by 4, so that array is correctly sized when trimmed later.
            }

            //Finally, we pad out the output if required.
            switch (remainderBytes)
            {
                default:
                    {
                        throw new OverflowException();
                    }

                case 1:
                    {
                        dst[dstSize] = pad;
                        dst[dstSize + 1] = pad;
                        dst[dstSize + 2] = pad;
                        dstSize += 3;

                        break;
                    }

                case 2:
                    {
                        dst[dstSize] = pad;
                        dst[dstSize + 1] = pad;
                        dstSize += 2;
                        break;
                    }

                case 3:
                    {
                        dst[dstSize] = pad;
                        dstSize++;
                        break;
                    }


               
            }

            //Trim portions of array which we didn't use.
            System.Array.Resize(ref dst, (int)dstSize);
           

            return dst;

        }

        /// <summary>
        /// Writes the 85^4 digit into the last slot of the group and leaves value % 85^4 in value
        /// for the next, smaller place. Encode1 through Encode3 do the same for their own place and
        /// slot.
        /// </summary>
        private static void Encode0(ref uint value, byte[] dst, uint i)
        {
            dst[i + 4] = chars[value / Place0Value];

            // This simplifies to value % Place0Value.
            value = value - (value - value % Place0Value);
        }

        private static void Encode1(ref uint value, byte[] dst, uint i)
        {
            dst[i + 3] = chars[value / Place1Value];

            value = value - (value - value % Place1Value);
        }

        private static void Encode2(ref uint value, byte[] dst, uint i)
        {
            dst[i + 2] = chars[value / Place2Value];

            value = value - (value - value % Place2Value);
        }

        private static void Encode3(ref uint value, byte[] dst, uint i)
        {
            dst[i + 1] = chars[value / Place3Value];

            value = value - (value - value % Place3Value);
        }

        /// <summary>
        /// By this point value must already be below 85. A larger value means the higher places
        /// were skipped.
        /// </summary>
        private static void Encode4(ref uint value, byte[] dst, uint i)
        {
            if (value >= Place3Value)
                throw new OverflowException();

            dst[i] = chars[value];
        }

        /// <summary>
        /// Fills all 5 slots of a full group. Slot i holds the units digit and slot i+4 holds the
        /// 85^4 digit.
        /// </summary>
        private static void EncodeUInt(uint value, byte[] dst, uint i)
        {
            //Actually just does what the above functions do. Optimized for no extra padding.

            Encode0(ref value, dst, i);
            Encode1(ref value, dst, i);
            Encode2(ref value, dst, i);
            Encode3(ref value, dst, i);
            Encode4(ref value, dst, i);
        }


        #region Decoding

        /// <summary>
        /// Reverses Encode. Full 5-character groups become 4 big-endian bytes. A trailing group
        /// that is short or padded becomes 1–4 bytes. Any byte not in the alphabet throws
        /// OverflowException.
        /// </summary>
        public static byte[] Decode(byte[] src)
        {
            Init();

            uint numBytes = (uint)src.Length;                              // Number of bytes
            uint remainderBytes = numBytes % 5;                            //Number of remainder bytes (0-4)
            uint numPasses = numBytes / 5;                                 //Number of decoding passes

            uint dstSize = numPasses * 4;                                    //Size of decoded bytes
            // Reserves 4 bytes for a partial group. Bytes implied by padding are subtracted before
            // the final trim.
            if (remainderBytes > 0) dstSize += 4;     //Add extra bytes for remainder bytes, since Base85 decoding may yield 4 bytes when remainders are present, potentially with padding.

            byte[] dst = new byte[dstSize];

            if (numPasses > 0)
            {
                //If our source only had portions with no padding, then it's possible our source contains padding in the last four bytes,
                //which was not indicated by the remainder length.
                if (src[(numPasses * 5) - 1] == pad)
                {
                    numPasses--;
                    remainderBytes = 5;
                }
            }
        

            uint si = 0; //source start index
            uint di = 0; //destination start index

            for (uint n = 0; n < numPasses; n++)
            {
                PutUint32(dst, di, DecodeUInt(ref src, si));

                si += 5;
                di += 4;
            }

            //If we've processed all the initial bytes, return as is.
            if (si == numBytes)
                return dst;

            uint val = 0; //The value for the remaining bytes
            uint padCount = 0; //Amount of padding to use when processing 4 byte array.

            if (remainderBytes <= 0 || remainderBytes >= 6)
                throw new OverflowException();

            //Decode remainder bytes.

            if (remainderBytes >= 1)
            {
                byte b = src[si];

                // The first character of a group is its units digit and is always a real digit,
                // never padding.
                if (b == pad) throw new OverflowException();

                val += GetCharIndex(b) * Place4Value;
            }

            if (remainderBytes >= 2)
            {
                byte b = src[si + 1];

                // Pads are counted rather than stopping the scan. A digit that appears after a pad
                // is still added at its own place.
                if (b == pad)
                    padCount++;
                else
                    val += GetCharIndex(b) * Place3Value;
            }

            if (remainderBytes >= 3)
            {
                byte b = src[si + 2];

                if (b == pad)
                    padCount++;
                else
                    val += GetCharIndex(b) * Place2Value;
            }

            if (remainderBytes >= 4)
            {
                byte b = src[si + 3];

                if (b == pad)
                    padCount++;
                else
                    val += GetCharIndex(b) * Place1Value;
            }

            if (remainderBytes >= 5)
            {
                byte b = src[si + 4];

                if (b == pad)
                    padCount++;
                else
                    val += GetCharIndex(b) * Place0Value;
            }


            //Set the 4 bytes of the uint into the destination array.
            switch (padCount)
                {
                    case 0:
                        dst[di] = (byte)((val >> 24) & 0xFF);
                        dst[di + 1] = (byte)((val >> 16) & 0xFF);
                        dst[di + 2] = (byte) ((val >> 8) & 0xFF);
                        dst[di + 3] = (byte) (val & 0xFF);
                        break;

                    case 1:
                        dst[di] = (byte)((val >> 16) & 0xFF);
                        dst[di + 1] = (byte)((val >> 8) & 0xFF);
                        dst[di + 2] = (byte) (val & 0xFF);
                        dstSize--; //One less byte to transmit, so that array's correctly sized when trimmed later.
                        break;

                    case 2:
                        dst[di] = (byte)((val >> 8) & 0xFF);
                        dst[di + 1] = (byte) (val & 0xFF);
                        dstSize -= 2; //Two less bytes to transmit, so that array's correctly sized when trimmed later.
                        break;

                    case 3:
                        dst[di] = (byte) (val & 0xFF);
                        dstSize -= 3; //Three less bytes to transmit, so that array's correctly sized when trimmed later.
                        break;

                    default:
                        {
                            throw new OverflowException();

                        }
                }

            //Trim portions of array which we didn't use.
            System.Array.Resize(ref dst, (int)dstSize);

            return dst;
        }

        /// <summary>
        /// Decodes one unsigned 32 bit integer from the 5 bytes starting at the given position from the array given.
        /// I.e. the array must have at least the 5 bytes needed from the position given to avoid overflow.
        /// Please ensure that the next 5 bytes are not padding, since the function does not check for this.
        /// </summary>
        public static uint DecodeUInt(ref byte[] src, uint i)
        {
            uint ret = 0;

            ret += GetCharIndex(src[i]);
            ret += GetCharIndex(src[i + 1]) * Place3Value;
            ret += GetCharIndex(src[i + 2]) * Place2Value;
            ret += GetCharIndex(src[i + 3]) * Place1Value;
            ret += GetCharIndex(src[i + 4]) * Place0Value;

            return ret;
        }


        /// <summary>
        /// Linear search over the alphabet, returning the digit value of the byte. A byte not in
        /// the alphabet, including the pad byte, throws.
        /// </summary>
        private static uint GetCharIndex(byte i)
        {
            for (uint n = 0; n < chars.Length; n++)
            {
                if (chars[n] == i)
                    return n;
            }
           
            //Couldn't find index in our array.
            throw new OverflowException();
        }

        #endregion


        /// <summary>
        /// Big-endian: bytes 0x01 0x02 0x03 0x04 give 0x01020304. PutUint32 is the exact inverse.
        /// </summary>
        private static uint GetUint32(byte[] src, uint i)
        {
            return ((uint)src[i] << 24) |
                   ((uint)src[i + 1] << 16) |
                   ((uint)src[i + 2] << 8) |
                   (src[i + 3]);
        }

        private static void PutUint32(byte[] dst, uint i, uint data)
        {
            dst[i] = (byte)((data >> 24) & 0xFF);
            dst[i + 1] = (byte)((data >> 16) & 0xFF);
            dst[i + 2] = (byte)((data >> 8) & 0xFF);
            dst[i + 3] = (byte)((data) & 0xFF);
        }

    }

}
