/*
 * Checks whether this machine holds a valid license for a user name, using native Register.dll and
 * GetHDSerial.dll calls. ValidLicense reads and time-checks the hardware serial, then decodes
 * license.ini through DecryptStr, StrToBin2 and the checksum-ruled decrypt. It passes the result
 * to ValidLicenseEx, which compares name, serial and expiry against the date from CheckUseRecord.
 * On failure it requests a license from GetRegisterCode; ValidLicense2 stores that license in
 * license.ini and a use record, then runs ValidLicense again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace VerifyLicenseCS
{
    public class VerifyLicense
    {
        /// <summary>
        /// Registers the code-page provider so GetEncoding("gb2312") resolves on runtimes that lack
        /// it by default.
        /// </summary>
        static VerifyLicense()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
        /// <summary>
        /// Callers treat a return of 0 as a filled serial buffer.
        /// </summary>
        [DllImport("GetHDSerial.dll", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]

        public static extern int GetHDSerial( [In,Out]byte[] buf, int nsize);

        [DllImport("Register.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]

        public static extern int GetRegisterCode( string sname,string shdcode, [In, Out]Byte[] buf, int nsize);
        [DllImport("Register.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]

        public static extern int BinToStr2( Byte[] bin,int bsize, [In, Out]Byte[] buf, int nsize);

        [DllImport("Register.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]

        public static extern int StrToBin2( Byte[] str, [In, Out] Byte[] buf, int nsize);
        [DllImport("Register.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]

        public static extern int CheckUseRecord(string slicense, string curtime, [In, Out] Byte[] buf);
        [DllImport("Register.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]

        public static extern int SaveUseRecord(string slicense, string str, int append);

        /// <summary>
        /// Returns the whole file text, or an empty string when the file is absent, which
        /// ValidLicense treats as no stored license. The path is relative to the working directory.
        /// </summary>
        public string LoadConfig()
        {
            string finame = "./license.ini";
            if (File.Exists(finame))
            {
                StreamReader str = new StreamReader(finame);
                string ln = str.ReadToEnd();
                str.Close();
                return ln;
            }
            return "";
        }
        public void SaveConfig(string str)
        {
            StreamWriter strw = new StreamWriter("./license.ini");
            strw.Write(str);
            strw.Close();
        }
        /// <summary>
        /// Returns 0 on a match. CheckUseRecord must first supply a yyyyMMdd date in scnt, and any
        /// nonzero result rejects. An 8-byte sn is a little-endian bit field: bits 0-13 are days
        /// added to that date, bits 14-53 are compared with sHDSerial, and bits 54-63 are compared
        /// with sname. Other sizes are read as the text name|serial|expiry.
        /// </summary>
        public int ValidLicenseEx(string slicense, byte[] sn, int nsize, string sname, string sHDSerial)
        {
            DateTime dtime = DateTime.Now;
            string time = dtime.ToString("yyyyMMdd");
            byte[] scnt = new byte[64];
            if (CheckUseRecord(slicense, time, scnt) != 0) return -1;
            string scount = System.Text.Encoding.Default.GetString(scnt);
            scount = scount.Trim('\0');
            string[] token = new string[3];
            if (nsize == 8)
            {
                int cn = 0;
                int appdays = 0;
                Int64 magicnum = 0;             
                cn = unchecked( (int)((sn[6]| (sn[7] << 8)) >> 6));
                magicnum = unchecked(((sn[1] | ((Int64)sn[2] << 8) | ((Int64)sn[3] << 16) | ((Int64)sn[4] << 24) | ((Int64)sn[5] << 32) | ((Int64)sn[6] << 40)) >> 6) & 0xffffffffff);
                // Example: sn[0] 0x2D and sn[1] 0x01 give 0x012D = 301 days; the mask keeps 14
                // bits, so the most is 16383.
                appdays = ((sn[0] | (sn[1] << 8)) & 0x3fff);
                DateTime tm = new DateTime();
                tm = DateTime.ParseExact(scount, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                tm = tm.AddDays(appdays);
                token[0] = cn.ToString();
                token[1] = magicnum.ToString();
                token[2] = tm.ToString("yyyyMMdd");
            }
            else
            {                                
                Encrypt.RemoveRandStr(ref sn);
                token = System.Text.Encoding.Default.GetString(sn, 0, nsize).Trim('\0').Split('|');
            }
            if (token.Length == 3)
            {
                string[] names = new string[2];
                names = token[0].Split('/');
                // A name with exactly one '/' matches if either half or the whole equals sname;
                // otherwise the whole must match. yyyyMMdd strings order like dates, so an expiry
                // equal to today still passes.
                if ((names.Length != 2 ? token[0] == sname : token[0] == sname || names[0] == sname || names[1] == sname) && token[1] == sHDSerial && token[2].CompareTo(time) >= 0)
                {
                    // A passing check appends today's date to the use record.
                    SaveUseRecord(slicense, time, 1);
                    return 0;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns 0 for a valid license, -1 otherwise. If GetHDSerial fails, the serial stays
        /// empty. If it succeeds but its stamp is 60 or more units from now, validation stops at
        /// once.
        /// </summary>
        public int ValidLicense(int ver, string sname)
        {            
            string hdstr = "";
            byte[] hds = new byte[Encrypt.CODE_R_SPACE];
            if (GetHDSerial(hds,hds.Length) == 0)
            {
                // Decoded as gb2312, then re-encoded with the default encoding for the byte-level
                // decoding.
                hdstr = System.Text.Encoding.GetEncoding("gb2312").GetString(hds);
                hdstr = hdstr.Trim('\0');
                hds = System.Text.Encoding.Default.GetBytes(hdstr);                
                if (Encrypt.DecryptStrPeriod(ref hds,60) != 0) return -1;
                hdstr = System.Text.Encoding.Default.GetString(hds);
                hdstr = hdstr.Trim('\0');
            }
            string ln = LoadConfig();
            if (ln.Length > 0)
            {
                // The raw file text stays in ln because ValidLicenseEx passes it to the native
                // use-record calls.
                byte[] arr = System.Text.Encoding.Default.GetBytes(ln);
                Encrypt.DecryptStr(ref arr);
                byte[] ans = new Byte[Encrypt.CODE_R_SPACE];
                int n = StrToBin2(arr, ans, ans.Length);
                // StrToBin2 may report more bytes than the 256-byte buffer holds; that count is
                // rejected before it is used for indexing.
                if (ans.Length < n) return -1;
                // The rule is the byte sum of the still-scrambled data; reordering does not change
                // that sum, so it is the same before and after decrypt.
                Encrypt.decrypt(ref ans, (uint)n,Encrypt.GetCheckSum(ans,(uint)n));
                if (ValidLicenseEx(ln, ans, n, sname, hdstr) == 0) return 0;
            }
            byte[] lic = new byte[Encrypt.CODE_R_SPACE];
            // Fallback when no stored license validates: request one for this name and serial.
            if (GetRegisterCode(sname, hdstr,lic, lic.Length) == 0)
            {
                string sz = System.Text.Encoding.GetEncoding("gb2312").GetString(lic);
                sz = sz.Trim('\0');
                return ValidLicense2(ver, sname, sz);
            }
            return -1;
        }
        /// <summary>
        /// Saves slic first because the re-run of ValidLicense reads it back from license.ini; the
        /// use record is rewritten (append 0) with the license and today's date.
        /// </summary>
        public int ValidLicense2(int ver,string sname, string slic)
        {
            SaveConfig(slic);
            DateTime dtime = DateTime.Now;
            string sdate = dtime.ToString("yyyyMMdd");
            SaveUseRecord(slic,slic+"|"+sdate, 0);
            return ValidLicense(ver, sname);
        }
    }
}
