using System;
namespace VerifyLicenseCS
{
    class Program
    {
        // example NAME [CODE]: checks the licence in ./license.ini for NAME, or registers CODE first.
        static void Main(string[] args)
        {
            VerifyLicense vl = new VerifyLicense();
            int ret = args.Length > 1 ? vl.ValidLicense2(1, args[0], args[1]) : vl.ValidLicense(1, args[0]);
            Console.WriteLine(ret == 0 ? "licence valid" : "licence refused");
        }
    }
}
