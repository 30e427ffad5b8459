/*
 * Tests for Encrypt: block encrypt and decrypt must round-trip at every length below CODE_R_SPACE,
 * the string scramble must reverse, stale time stamps are refused, and separators are stripped.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;
namespace VerifyLicenseCS
{
    public class EncryptTests
    {
        [Fact]
        public void DecryptUndoesEncryptWithTheChecksumRule()
        {
            for (uint n = 1; n < Encrypt.CODE_R_SPACE; n++)
            {
                byte[] orig = new byte[Encrypt.CODE_R_SPACE];
                for (int i = 0; i < n; i++) orig[i] = (byte)(i + 1);
                byte[] data = (byte[])orig.Clone();
                Encrypt.encrypt(ref data, n, Encrypt.GetCheckSum(data, n));
                // Inputs shorter than eight bytes may come back unchanged; from eight bytes up
                // they must differ.
                Assert.True(n < 8 || !data.SequenceEqual(orig));
                // The checksum is taken again from the scrambled bytes, so the round trip holds
                // only if it matches the one taken before encrypting.
                Encrypt.decrypt(ref data, n, Encrypt.GetCheckSum(data, n));
                Assert.Equal(orig, data);
            }
        }

        [Fact]
        public void DecryptStrUndoesEncryptStr()
        {
            byte[] str = Encoding.Default.GetBytes("E1A");
            Encrypt.EncryptStr(ref str);
            Assert.Equal("W4Q", Encoding.Default.GetString(str));
            Encrypt.DecryptStr(ref str);
            Assert.Equal("E1A", Encoding.Default.GetString(str));
        }

        static byte[] Stamped(DateTime time)
        {
            // The stamp is the text, a space, then local time as 14 digits.
            byte[] str = Encoding.Default.GetBytes("SERIAL9 " + time.ToString("yyyyMMddHHmmss"));
            Encrypt.EncryptStr(ref str);
            return str;
        }

        [Fact]
        public void DecryptStrPeriodAcceptsOnlyTheCurrentTime()
        {
            byte[] now = Stamped(DateTime.Now);
            Assert.Equal(0, Encrypt.DecryptStrPeriod(ref now, 60));
            // On success the buffer is cut to the text before the stamp.
            Assert.Equal("SERIAL9", Encoding.Default.GetString(now));
            byte[] old = Stamped(DateTime.Now.AddHours(-1));
            Assert.Equal(-1, Encrypt.DecryptStrPeriod(ref old, 60));
        }

        [Fact]
        public void RemoveRandStrDropsTheSeparators()
        {
            byte[] str = Encoding.Default.GetBytes("1`2~3");
            Encrypt.RemoveRandStr(ref str);
            Assert.Equal("123", Encoding.Default.GetString(str));
        }
    }
}
