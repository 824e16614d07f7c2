/*
 * General helpers for the PSoC6 driver: a stopwatch timer, 32-bit rotates, byte-array comparison
 * and splitting, a JSON round trip into a dictionary, base64url coding, EC public key records
 * built from raw coordinates, and DER-to-PEM text. The stopwatch is the only shared state, and
 * every other method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Diagnostics;

using System.Runtime.InteropServices;

namespace EllaRo
{
    [Serializable()]
    public class AlgoBriteroPsoc6Helper
    {
        readonly Stopwatch stopWatch = new Stopwatch();

        #region Time Functions

        /// <summary>
        /// Start and Stop never reset the stopwatch, so the elapsed time adds up over every
        /// Start/Stop pair for the life of this instance.
        /// </summary>
        public void StartTimer() { stopWatch.Start(); }
        public void StopTimer() { stopWatch.Stop(); }
        public double GetElapsedTime() { return stopWatch.Elapsed.TotalMilliseconds; }
        #endregion

        #region Miner Functions        

        public uint RotateLeft(uint value, int count)
        {
            // C# masks a uint shift count to its low five bits, so a count of 0 returns the value
            // unchanged. Example: RotateLeft(0x80000001, 1) is 0x00000002 | 0x00000001 =
            // 0x00000003.
            return (value << count) | (value >> (32 - count));
        }

        public uint RotateRight(uint value, int count)
        {
            // Example: RotateRight(0x00000003, 1) is 0x00000001 | 0x80000000 = 0x80000001, which
            // undoes the RotateLeft example.
            return (value >> count) | (value << (32 - count));
        }

        public bool CompareArrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            else
            {
                for (int x = 0; x < a.Length; x++)
                {
                    if (a[x] != b[x]) { return false; }
                }

                return true;
            }
        }

        public bool CompareArrays(byte[] a, byte[] b, long length)
        {
            // Only the first length bytes are compared. A length longer than either array returns
            // false instead of throwing, and a length of 0 returns true.
            if (length > a.Length || length > b.Length)
            {                
                return false;
            }

            for (long x = 0; x < length; x++)
            {
                if (a[x] != b[x]) { return false; }
            }

            return true;
        }

        public bool CompareArrays(byte[] a, byte[] b, long indexA, long indexB, long length)
        {
            // These checks keep the loop inside both arrays. Example: a = {1,2,3,4}, b = {3,4},
            // indexA 2, indexB 0, length 2 passes every check, compares 3 with 3 and 4 with 4, and
            // returns true.
            if (length > a.Length || length > b.Length) { return false; }

            if (indexA >= a.Length)                     { return false; }
            if (indexB >= b.Length)                     { return false; }

            if ((a.Length - indexA) < length)           { return false; }
            if ((b.Length - indexB) < length)           { return false; }

            for (long x = 0; x < length; x++)
            {
                if (a[indexA + x] != b[indexB + x]) { return false; }
            }

            return true;
        }

        public Dictionary<string, TValue> ToDictionary<TValue>(object obj)  // By Newtonsoft.Json.JsonConvert
        {
            // The keys of the result are the JSON property names of obj, and each value must
            // convert to TValue.
            var json = JsonConvert.SerializeObject(obj);
            var dictionary = JsonConvert.DeserializeObject<Dictionary<string, TValue>>(json);

            return dictionary;
        }

        public IEnumerable<byte[]> SplitByteArray(byte splitByte, byte[] buffer)
        {
            // Nothing runs until the result is enumerated. Each separator ends the current chunk,
            // so {1,0,2,3,0} split on 0 yields {1}, {2,3} and a final empty array. Adjacent
            // separators also yield empty arrays, and an empty buffer yields one empty array.
            var bytes = new List<byte>();
            foreach (byte b in buffer)
            {
                if (b != splitByte)
                    bytes.Add(b);
                else
                {
                    yield return bytes.ToArray();
                    bytes.Clear();
                }
            }
            yield return bytes.ToArray();
        }

        #endregion

        #region > Special cases for Cypress Security test

        public byte[] base64urldecode(string arg)
        {
            string s = arg;
            s = s.Replace('-', '+'); // 62nd char of encoding
            s = s.Replace('_', '/'); // 63rd char of encoding
            // This restores the padding that base64urlencode strips. A length of 1 mod 4 cannot
            // come from whole bytes, so it throws. Example: "AQ" becomes "AQ==" and decodes to the
            // single byte 0x01.
            switch (s.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 2: s += "=="; break; // Two pad chars
                case 3: s += "="; break; // One pad char
                default: throw new Exception("Illegal base64url string!");
            }

            return Convert.FromBase64String(s); // Standard base64 decoder
        }

        public string base64urlencode(byte[] arg)
        {
            string s = Convert.ToBase64String(arg);
            // Example: the bytes {0xFB, 0xFF} encode to "+/8=", and the padding strip and
            // character swaps turn that into "-_8".
            s = s.Split('=')[0];
            s = s.Replace('+', '-');
            s = s.Replace('/', '_');
            return s;
        }

        public Dictionary<string, object> AddPublicKey(byte[] pubKey)
        {
            Dictionary<string, object> key = new Dictionary<string, object>();

            byte[] x = new byte[32];
            byte[] y = new byte[32];

            // pubKey must hold at least 64 bytes, with x in bytes 0..31 and y in bytes 32..63. A
            // shorter array makes Array.Copy throw.
            Array.Copy(pubKey, 0, x, 0, x.Length);
            Array.Copy(pubKey, 32, y, 0, y.Length);

            string sX = base64urlencode(x);
            string sY = base64urlencode(y);

            key.Add("kty", "EC");
            key.Add("use", "sig");
            key.Add("crv", "P-256");
            key.Add("x", sX);
            key.Add("y", sY);


            return key;
        }



        public object AddPublicKeyReturnObject(byte[] pubKey)
        {
            byte[] x = new byte[32];
            byte[] y = new byte[32];

            Array.Copy(pubKey, 0, x, 0, x.Length);
            Array.Copy(pubKey, 32, y, 0, y.Length);

            string sX = base64urlencode(x);
            string sY = base64urlencode(y);

            Key key = new Key()
            {
                kty = "EC",
                use = "sig",
                crv = "P-256",
                x = sX,
                y = sY
            };

            return key;
        }

        /// <summary>
        /// The field names match the keys used by AddPublicKey, so a Key serialized with
        /// Newtonsoft.Json has the same JSON property names as that dictionary.
        /// </summary>
        public class Key
        {
            public string kty;
            public string use;
            public string crv;
            public string x;
            public string y;
        }

        public string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public string DerToPemCertificate(byte[] derCertificate)
        {
            if (derCertificate == null) return null;

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // Base64FormattingOptions.None keeps the whole body on one line with no 76-character
            // breaks. A null input returns null instead of throwing.
            builder.AppendLine(System.Convert.ToBase64String(derCertificate, Base64FormattingOptions.None));
            builder.AppendLine("-----END CERTIFICATE-----");
            return builder.ToString();
        }

        public string DerToPemPrivateKey(byte[] derPrivateKey)
        {
            if (derPrivateKey == null) return null;

            StringBuilder builder = new StringBuilder();
            // Unlike the certificate version, no BEGIN or END lines are written: the result is one
            // base64 line plus a newline.
            builder.AppendLine(System.Convert.ToBase64String(derPrivateKey, Base64FormattingOptions.None));
            return builder.ToString();
        }

        #endregion
    }
}
