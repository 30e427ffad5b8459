/* Stand-in for GetHDSerial.dll, the native library that reads the disk's serial (a device).
   It reports this machine's id instead, stamped and scrambled as VerifyLicense.ValidLicense
   decodes it with Encrypt.DecryptStrPeriod: "serial yyyyMMddHHmmss", digits d -> (d+3)%10, E -> W, A -> Q. */
#include <stdio.h>
#include <string.h>
#include <time.h>

int GetHDSerial(char *buf, int nsize)
{
    char serial[64], stamp[16];
    FILE *f = fopen("/etc/machine-id", "r");
    if (f == NULL) return -1;
    int ok = fscanf(f, "%63s", serial) == 1;
    fclose(f);
    time_t now = time(NULL);
    strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", localtime(&now));
    if (!ok || snprintf(buf, nsize, "%s %s", serial, stamp) >= nsize) return -1;
    for (char *p = buf; *p; p++)
    {
        if (*p >= '0' && *p <= '9') *p = (*p - '0' + 3) % 10 + '0';
        else if (*p == 'E') *p = 'W';
        else if (*p == 'A') *p = 'Q';
    }
    return 0;
}
