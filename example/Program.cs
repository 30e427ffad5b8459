/*
 * Command-line licence check: a name alone goes to ValidLicense, a name plus code goes to
 * ValidLicense2, and only zero means valid.
 */
using System;
namespace VerifyLicenseCS
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) { Console.WriteLine("usage: example NAME [CODE]"); return; }
            VerifyLicense vl = new VerifyLicense();
            int ret = args.Length > 1 ? vl.ValidLicense2(1, args[0], args[1]) : vl.ValidLicense(1, args[0]);
            Console.WriteLine(ret == 0 ? "licence valid" : "licence refused");
        }
    }
}
