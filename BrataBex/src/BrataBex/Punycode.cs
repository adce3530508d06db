/*
 * Converts domain names to the ASCII-compatible form of RFC 3492 and back. ToAscii splits a name
 * on dots and sends each label holding a character at or above 0x80 through Encode, prefixing the
 * result with "xn--". Encode and Decode share the constants, the digit mappings and Adapt, which
 * recomputes the bias after each encoded character so both sides pick the same digit thresholds.
 * Decode takes a bare encoded label and handles neither dots nor the prefix.
 */
using System;
using System.Text;

namespace BrataBex
{
    public class Punycode
    {
        /// <summary>
        /// Parameters of RFC 3492; Encode and Decode must use identical values or decoding yields
        /// different characters.
        /// </summary>
        internal const int Base = 36;
        internal const int MinThreshold = 1;
        internal const int MaxThreshold = 26;
        internal const int SkewBias = 38;
        internal const int Damp = 700;
        internal const int InitialBias = 72;
        internal const int InitialN = 128;
        internal const char Delimiter = '-';

        /**
         * encode each label of a domain name according to RFC-3492
         * @param input the string to encode
         * labels with non basic characters get the ACE prefix
         */
        public static string ToAscii(string input)
        {
            string result = "";

            int len = input.Length;

            if (len < 1)
                return "";

            string[] arr = input.Split('.');

            foreach (string value in arr)
            {
                // One character at or above 0x80 is enough to send the whole label through Encode.
                bool rawname = false;

                foreach (char c in value)
                {
                    // If is not ASCII-0 to ASCII-127
                    if (!IsBasic(c))
                        rawname = true;
                }

                string decoded;

                if (rawname)
                    decoded = "xn--" + Punycode.Encode(value);
                else
                    decoded = value;

                // An empty result marks the first label, so no dot precedes it; an empty leading
                // label leaves result empty, so ".a" comes out as "a".
                if (result == "")
                {
                    result = decoded;
                    continue;
                }

                result = result + "." + decoded;
            }

            return (result);
        }

        // bias adaptation function of RFC-3492
        public static int Adapt(int delta, int numPoints, bool firstTime)
        {
            // The first adaptation divides by Damp and later ones halve, then delta is scaled up
            // by the number of code points handled.
            if (firstTime)
                delta /= Damp;
            else
            {
                delta /= 2;
            }
            delta += delta / numPoints;

            int k = 0;

            // The limit is (35 * 26) / 2 = 455; each pass divides by 35 and adds 36 to k.
            while (delta > ((Base - MinThreshold) * MaxThreshold) / 2)
            {
                delta /= Base - MinThreshold;
                k += Base;
            }
            // For delta 1000, one point, first time: 1000 / 700 = 1, plus 1 / 1 gives 2, no loop,
            // so the result is 36 * 2 / 40 = 1.
            return (k + (Base - MinThreshold + 1) * delta / (delta + SkewBias));
        }

        // is character a basic code point (below 0x80)
        public static bool IsBasic(char c) => c < 0x80;

        /**
          * punycode a digit into a character value
          */
        public static int EncodeDigit(int d)
        {
            // Digits 0 to 25 map to 'a' to 'z' and 26 to 35 to '0' to '9', so 26 gives 48, which
            // is '0'.
            if (d >= MaxThreshold) // 26 to 35 are the digits 0-9
            {
                if (d >= Base)
                    throw new Exception("BAD INPUT");

                return d + 48 - 26; // convert into 0-9
            }

            return d + 97; // convert into a lowercase letter
        }

        public static int DecodeDigit(int cp)
        {
            // The unsigned cast turns values below the range into large numbers, so one comparison
            // checks both ends; '/' (47) wraps and is rejected.
            if ((uint)(cp - 48) < 10)
                return (cp - 48 + 26); // convert 0-9 into digit + 26
            if ((uint)(cp - 65) < 26)
                return (cp - 65); // convert A-Z into digit
            if ((uint)(cp - 97) < 26)
                return (cp - 97); // convert a-z into digit

            throw new Exception("BAD INPUT");
        }

        /**
         * encode a string according to the RFC-3492
         * @param input the string to encode
         * @return string
         */
        public static string Encode(string input)
        {
            StringBuilder output = new StringBuilder();
            int n, delta, b, h, bias;
            int q; // actual character index within the input

            n = InitialN;
            delta = 0;
            bias = InitialBias;

            b = 0; // number of basic code points

            // Basic characters are copied first, in order, and b counts them so the delimiter and
            // h start correctly.
            for (q = 0; q < input.Length; q++)
            {
                char c = input[q];
                if (IsBasic(c))
                {
                    output.Append(c);
                    b++;
                }
            }

            // Without basic characters no delimiter is written, which Decode reads as an empty
            // basic part.
            if (b > 0)
                output.Append(Delimiter);

            h = b; // number of code points handled so far

            while (h < input.Length)
            {
                int value;
                int m1;

                m1 = int.MaxValue;

                for (q = 0; q < input.Length; q++)
                {
                    value = input[q];

                    if (value >= n && m1 > value)
                        m1 = value;
                }

                if (m1 - n > (int.MaxValue - delta) / (h + 1))
                    throw new Exception("OVERFLOW"); // overflow

                delta += (m1 - n) * (h + 1);
                n = m1;

                // Each pass visits every position: smaller characters bump delta, and each
                // occurrence of n emits delta as a variable-length number, then restarts delta at
                // zero.
                for (q = 0; q < input.Length; q++)
                {
                    // Store the (loop) delta
                    int l_delta;

                    int c = input[q];

                    if (c < n)
                    {
                        delta++;
                        if (delta == 0)
                            throw new Exception("OVERFLOW");
                    }

                    if (c == n)
                    {
                        l_delta = delta;

                        // t comes from bias, clamped to 1..26, and a digit below t ends the
                        // number. For "ü": delta 124, t 1 gives 't' and 3, t 1 gives 'd' and 0, t
                        // 26 stops and 'a' closes, so "tda".
                        for (int thisK = Base; ; thisK += Base)
                        {
                            int t;
                            if (thisK <= bias)
                                t = MinThreshold;
                            else if (thisK >= bias + MaxThreshold)
                                t = MaxThreshold;
                            else
                                t = thisK - bias;

                            if (l_delta < t)
                                break;

                            int qMinusT = l_delta - t;
                            int baseMinusT;

                            baseMinusT = Base - t;

                            output.Append((char)EncodeDigit(t + qMinusT % baseMinusT));

                            l_delta = qMinusT / baseMinusT;
                        }

                        output.Append((char)EncodeDigit(l_delta));

                        // h equals b only for the first emitted character, so only then is the
                        // Damp division used.
                        bias = Adapt(delta, h + 1, h == b);

                        delta = 0;
                        ++h;
                    }
                }

                ++delta;
                ++n;
            }

            return (output.ToString());
        }

        /**
         * decode an encoded string
         * @param input the string to decode
         * @return string
         */
        public static string Decode(string input)
        {
            int n, i, t, digit, oldi, w, k, bias, pos;
            StringBuilder output = new StringBuilder();

            n = InitialN; // 128
            i = 0;
            bias = InitialBias; // 72

            int sb1;
            // The last '-' splits basic characters from digits; if it is absent or at index 0, the
            // whole input is digits.
            sb1 = input.LastIndexOf(Delimiter);

            if (sb1 <= 0)
                pos = 0;
            else
            {
                for (int q = 0; q < sb1; ++q)
                {
                    char c = input[q];
                    if (!IsBasic(c))
                        throw new Exception("BAD INPUT");

                    output.Append(c);
                }

                pos = sb1 + 1;
            }

            while (pos < input.Length)
            {
                oldi = i;

                // Reads one variable-length integer whose weight w grows by (36 - t) per digit,
                // until a digit below t.
                for (w = 1, k = Base; ; k += Base)
                {
                    if (pos == input.Length)
                        throw new Exception("BAD DATA");

                    digit = DecodeDigit(input[pos++]);

                    if (digit > (int.MaxValue - i) / w)
                        throw new Exception("OVERFLOW");

                    i += digit * w;

                    // check for character count equal to each sub-string
                    if (k <= bias)
                        t = MinThreshold;
                    else if (k >= bias + MaxThreshold)
                        t = MaxThreshold;
                    else t = k - bias;

                    if (digit < t)
                        break;

                    w *= (Base - t);
                }

                // i encodes both how far n advances and where to insert: for "tda", i is 124 and
                // output is empty, so n becomes 128 + 124 = 252 ('ü') inserted at 0.
                bias = Adapt(i - oldi, output.Length + 1, oldi == 0);
                if (i / (output.Length + 1) > int.MaxValue - n)
                    throw new Exception("OVERFLOW");

                n += i / (output.Length + 1);
                i %= (output.Length + 1);

                output.Insert(i, (char)n);

                ++i;
            }

            return (output.ToString());
        }
    }
}
