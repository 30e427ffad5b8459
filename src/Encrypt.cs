/*
 * Obscures license data in two ways: _Encrypt reorders up to 256 bytes along a rule table picked
 * by a number, and _EncryptStr rewrites text by rotating digits and swapping a few letters. The
 * rule number is usually a byte sum from GetCheckSum, and reordering bytes does not change that
 * sum, so it can be taken from either the scrambled or the plain buffer. DecryptStrPeriod adds a
 * time check: the decoded text must end in a space and a timestamp close to the current clock. All
 * calls share the static g_szData buffer.
 */
using System;
using System.Linq;
using System.Text;
namespace VerifyLicenseCS
{
    class Encrypt
    {
        /// <summary>
        /// Size of each rule table's index space and of the scratch buffer; table indices wrap
        /// modulo this value.
        /// </summary>
        public static uint CODE_R_SPACE = 256;
        /// <summary>
        /// Adds the first nlen bytes into a uint that wraps on overflow; nlen must not exceed the
        /// array length, or indexing throws.
        /// </summary>
        public static UInt32 GetCheckSum(byte[] bytearr, UInt32 nlen)
        {
            UInt32 sum = 0;
            for (int i = 0; i < nlen; i++)
                sum += bytearr[i];
            return sum;
        }
        /// <summary>
        /// Picks one of three tables by nRule % 3 and offsets into it by nRule * 33, wrapping at
        /// 256. For nRule 5 and i 100: 5 % 3 is 2, so codeRule2 is read at (100 + 165) % 256 = 9.
        /// Because 2^32 is a multiple of 256, uint overflow in the sum does not change the wrapped
        /// index.
        /// </summary>
        static Byte GetRuleCell(UInt32 nRule, UInt32 i)
        {
            switch (nRule % 3)
            {
                case 1: return codeRule1[(i + nRule * 33) % CODE_R_SPACE];
                case 2: return codeRule2[(i + nRule * 33) % CODE_R_SPACE];
                case 0:
                default: return codeRule0[(i + nRule * 33) % CODE_R_SPACE];
            }
        }
        /// <summary>
        /// Copies the input to g_szData, then visits all 256 table cells in order and pairs each
        /// cell value j below nLen with a running counter i. Encrypting moves source byte i to
        /// position j. Decrypting moves byte j back to position i. Both directions walk the same
        /// pairing for a given nLen and nRule. The input must fit in the 256-byte buffer, or CopyTo
        /// throws.
        /// </summary>
        static void _Encrypt(ref byte[] pData, UInt32 nLen, UInt32 nRule, bool bEn)
        {
            if (pData == null || nLen <= 0) return;
            pData.CopyTo(g_szData, 0);
            UInt32 n = 0;
            UInt32 i = 0, j = 0;
            for (n = 0; n < CODE_R_SPACE; n++)
            {
                j = GetRuleCell(nRule, n);
                // Cells at or beyond nLen are skipped without advancing i, so only positions
                // inside the data take part.
                if (j < nLen)
                {
                    if (bEn) pData[j] = g_szData[i];
                    else pData[i] = g_szData[j];
                    i++;
                }
            }
        }
        public static void encrypt(ref byte[] pData, UInt32 nLen, UInt32 nRule)
        {
            _Encrypt(ref pData, nLen, nRule, true);
        }
        public static void decrypt(ref byte[] pData, UInt32 nLen, UInt32 nRule)
        {
            _Encrypt(ref pData, nLen, nRule, false);
        }
        /// <summary>
        /// Works in place on byte values; only digits and the mapped letters change, and every
        /// other byte passes through.
        /// </summary>
        static void _EncryptStr(ref byte[] pStr, Boolean bEn)
        {
            int nLen = pStr.Length;
            for (int i = 0; i < nLen; i++)
            {
                Byte d = pStr[i];
                // Digits rotate by three: encrypting '8' gives (8 + 3) % 10 = 1, and decrypting
                // '1' gives (1 - 3 + 10) % 10 = 8. Adding 10 keeps the value from going negative.
                if (d >= '0' && d <= '9')
                {
                    if (bEn)  d = (Byte)((d - '0' + 3) % 10 + '0');
                    else d = (Byte)((d - '0' - 3 + 10) % 10 + '0');
                    pStr[i] = d;
                }
            }
            // Encrypting replaces column 0 letters with column 1 letters, and decrypting does the
            // reverse. Digits and letters never overlap, so running this pass after the digit pass
            // gives the same result in both directions.
            int nSize = 2;
            for (int i = 0; i < nSize; i++)
            {
                Byte s = g_szMap[i, bEn ? 0 : 1];
                Byte d = g_szMap[i, bEn ? 1 : 0];
                for (int j = 0; j < nLen; j++)
                    if (pStr[j] == s) pStr[j] = d;
            }
        }
        public static void EncryptStr(ref byte[] pStr)
        {
            _EncryptStr(ref pStr, true);
        }
        public static void DecryptStr(ref byte[] pStr)
        {
            _EncryptStr(ref pStr, false);
        }
        public static void FillRandStr(ref byte[] pStr, int nLen)
        {
        }
        /// <summary>
        /// Drops every byte equal to a g_szSep character and builds a new, shorter array that
        /// replaces the caller's reference through ref.
        /// </summary>
        public static void RemoveRandStr(ref Byte[] pStr)
        {
            for (int i = 0; i < g_szSep.Length;++i)
                pStr = pStr.Where(x => x != g_szSep[i]).ToArray();
        }
        /// <summary>
        /// Reserves the 14 characters of the yyyyMMddHHmmss stamp plus one separator within nSize;
        /// without that room the buffer is left untouched.
        /// </summary>
        public static void EncryptStrPeriod(ref Byte[] pStr, int nSize)
        {
            DateTime dtime = DateTime.Now;
            string time = dtime.ToString("yyyyMMddHHmmss");
            if (time.Length + pStr.Length + 1 < nSize)
            {
                Encoding.Default.GetBytes(time).CopyTo(pStr, pStr.Length);
                EncryptStr(ref pStr);
            }
        }
        /// <summary>
        /// Returns 0 when the decoded stamp after the first space is within nTime of now, and
        /// replaces pStr with the text before that space. Otherwise it returns -1 and re-encodes
        /// pStr to restore its encoded form. Stamps are compared as 14-digit numbers, so the window
        /// counts digit units, not seconds: the minute-second values 0059 and 0100 differ by 41.
        /// </summary>
        public static int DecryptStrPeriod(ref Byte[] pStr, int nTime)
        {
            int err = -1;
            DateTime dtime = DateTime.Now;
            string time = dtime.ToString("yyyyMMddHHmmss");
            DecryptStr(ref pStr);
            string[] arr = Encoding.Default.GetString(pStr).Split(' ');
            // Text without a space yields a single element and fails; a stamp that is not numeric
            // makes UInt64.Parse throw.
            if (arr.Length > 1 && Math.Abs((int)(UInt64.Parse(arr[1]) - UInt64.Parse(time))) < nTime)
            {
                err = 0;
                pStr = Encoding.Default.GetBytes(arr[0]);
            }
            else EncryptStr(ref pStr);
            return err;
        }
        /// <summary>
        /// Read by GetRuleCell when nRule % 3 is 0; _Encrypt compares each entry, as a target
        /// position, against the data length.
        /// </summary>
        static Byte[] codeRule0 = 
        {
            13,  19,  68,  59,  39, 121, 124, 141, 152, 163, //原始数据的编排表
            186, 211, 237, 251, 248, 243, 241, 250, 195, 183,
            181, 158, 148,  99,  72,  37,  29,   6,   4,  11,
            15,  25,  35,  10,  20,  55,  52,  71,  42,  51,
            89, 103, 131, 138, 150, 176, 188, 203, 230, 227,
            221, 222, 224, 226, 232, 235, 233, 219, 209, 184,
            160, 143, 137, 140, 144, 146,  96,  98, 109, 106,
            77,  57,  44,  27,  17,  12,   2,   7,   9,  14,
            22,  38,  47,  50,  63,  67,  82,  86,  88,  75,
            65,  61,  64, 102,  93,  91,  41,  36,  46,  83,
            79,  81,   0,   3,  16,  18,  21,  24,  33,  31,
            26,  23,  32,  40,  56,  53,  60,  76,  66,  78,
            84,  90,  73,  45,  30,  58,  34,  54,  74,  85,
            87, 104, 111, 107,  97,  94,  80,  70,   5, 114,
            119, 120, 117,  95,  48,  69,  43,  28,   1,  62,
            49, 174, 178, 182, 173, 167, 159, 157, 166, 210,
            217, 215, 200, 198, 197, 213, 240, 246, 249, 242,
            223, 238, 228, 234, 218, 216, 245, 255, 253, 252,
            247, 205, 201, 196, 194, 187, 179, 177, 190, 199,
            185, 192, 115, 127, 128, 132, 118, 110, 105, 130,
            156, 169, 171, 172, 147, 139, 135, 134, 189, 207,
            193, 212, 239, 231, 220, 204, 191, 153, 149, 145,
            155, 165, 170, 142, 164, 180, 136, 162, 123, 126,
            112, 101,  92, 175, 229, 122, 113, 129, 125, 133,
            225, 214, 202, 254, 236, 208, 154, 151, 116, 161,
            168, 244, 108,   8, 206, 100
        };
        /// <summary>
        /// Read when nRule % 3 is 1.
        /// </summary>
        static Byte[] codeRule1 =
        {
            41,  36,  46,  83,  79,  81,   0,   3,  16,  18,
            21,  24,  33,  31,  26,  23,  48,  69,  43,  28,
            1,  62,  49, 174, 178, 182,   6,   4,  11,  15,
            166, 210, 144, 146,  96,  98, 109, 106,  77,  57,
            44,  27,  17,  12,   2,   7,   9,  14,  35,  10,
            20,  55,  52,  71,  42,  51,  89, 103, 131, 138,
            150, 176, 188, 203,  13,  19,  68,  59,  39, 121,
            124, 141, 152, 163, 186, 211, 237, 251, 248, 243,
            241, 250, 195, 183, 181, 158, 148,  99,  72,  37,
            29,  25, 173, 167, 159, 157, 217, 215, 200, 198,
            197, 213, 240, 246, 249, 242, 223, 238, 228, 234,
            218, 216, 230, 227, 221, 222, 224, 226, 232, 235,
            233, 219, 209, 184, 160, 143, 137, 140,  22,  38,
            47,  50,  63,  67,  82,  86,  88,  75,  65,  61,
            64, 102,  93,  91,  32,  40,  56,  53,  60,  76,
            66,  78,  84,  90,  73,  45,  30,  58,  34,  54,
            74,  85,  87, 104, 111, 107,  97,  94,  80,  70,
            5, 114, 119, 120, 117,  95, 245, 255, 253, 252,
            247, 205, 201, 196, 194, 187, 179, 177, 190, 199,
            185, 192, 115, 127, 128, 132, 118, 110, 105, 130,
            156, 169, 171, 172, 147, 139, 135, 134, 189, 207,
            193, 212, 239, 231, 220, 204, 191, 153, 149, 145,
            155, 165, 170, 142, 164, 180, 136, 162, 123, 126,
            112, 101,  92, 175, 229, 122, 113, 129, 125, 133,
            225, 214, 202, 254, 236, 208, 154, 151, 116, 161,
            168, 244, 108,   8, 206, 100
        };
        /// <summary>
        /// Read when nRule % 3 is 2.
        /// </summary>
        static Byte[] codeRule2 =
        {
            41,   8,  46,  83,  79,  81,   0,   3,  16,  18,
            21,  24,  33,  31,  26,  23,  36,  48,  69,  43,
            28,   2,  62,  49, 174, 178, 182, 173, 167,   4,  11,
            15, 144, 146,  96,  98, 109, 106,  77,  57,  44,
            27,  17,  12,   1,   7,   9,  14,  74,  85,  87,
            104, 111, 107,  97,  94,  80,  70,   5, 114, 119,
            120, 117,  95, 217, 215, 200, 198, 197, 213, 240,
            246, 249, 242, 223, 238, 228, 234, 218, 216, 245,
            255, 253, 252, 247, 205, 201, 196, 194, 187, 179,
            177, 190, 199, 185, 192, 115, 127, 128, 132, 118,
            110, 105, 130, 156, 169, 171, 172, 147, 139, 135,
            134, 189, 207, 193, 212, 239, 231, 220, 204, 191,
            153, 149, 145, 155, 165, 170, 142, 164, 180, 136,
            162, 123, 126, 112, 101,  92, 175, 229, 122, 113,
            129, 125, 133,  13,  19,  68,  59,  39, 121, 124,
            141, 152, 163, 186, 211, 237, 251, 248, 243, 241,
            250, 195, 183, 181, 158, 148,  99,  72,  37,  29,
            6,  25, 159, 166, 210,  35,  10,  20,  55,  52,
            71,  42,  51,  89, 103, 131, 138, 150, 176, 188,
            203, 230, 227, 221, 222, 224, 226, 232, 235, 233,
            219, 209, 184, 160, 143, 137, 140,  22,  38,  47,
            50,  63,  67,  82,  86,  88,  75,  65,  61,  64,
            102,  93,  91,  32,  40,  56,  53,  60,  76,  66,
            78,  84,  90,  73,  45,  30,  58,  34,  54, 161,
            168, 244, 108, 206, 100, 225, 214, 202, 254, 236,
            157, 208, 154, 151, 116
        };
        /// <summary>
        /// Scratch copy of the input for _Encrypt, shared by every call; its length caps the data
        /// at 256 bytes.
        /// </summary>
        static Byte[] g_szData = new Byte[CODE_R_SPACE];
        static Byte[,] g_szMap = { { (Byte)'E', (Byte)'W' }, { (Byte)'A', (Byte)'Q' } };     //加密替换表：E->W, A->Q
        /// <summary>
        /// Characters that RemoveRandStr strips before license text is split.
        /// </summary>
        static Byte[] g_szSep = {(Byte)'`',(Byte)'~'};
    }
}
