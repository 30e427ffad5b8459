/* Working replacement for Register.dll, the maker's native companion of the licence check:
   the hexadecimal codec of the licence text and the licence's use record, kept in ./license.rec
   beside license.ini. GetRegisterCode stands in for the maker's register service and always refuses. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>

static const char *RECORD = "./license.rec";

int GetRegisterCode(const char *sname, const char *shdcode, char *buf, int nsize)
{
    return -1;
}

int BinToStr2(const unsigned char *bin, int bsize, char *buf, int nsize)
{
    if (nsize < bsize * 2 + 1) return -1;
    for (int i = 0; i < bsize; i++) sprintf(buf + i * 2, "%02X", bin[i]);
    buf[bsize * 2] = '\0';
    return bsize * 2;
}

int StrToBin2(const char *str, unsigned char *buf, int nsize)
{
    int n = 0;
    unsigned int b;
    while (n < nsize && isxdigit((unsigned char)str[n * 2]) && isxdigit((unsigned char)str[n * 2 + 1]))
    {
        sscanf(str + n * 2, "%2x", &b);
        buf[n++] = (unsigned char)b;
    }
    return n;
}

int SaveUseRecord(const char *slicense, const char *str, int append)
{
    FILE *f = fopen(RECORD, append ? "a" : "w");
    if (f == NULL) return -1;
    fprintf(f, "%s\n", str);
    return fclose(f);
}

/* 0, with the first-use date in buf (64 bytes, as ValidLicenseEx gives), when the record is
   slicense's and no date in it is later than curtime (a clock set back); else -1. */
int CheckUseRecord(const char *slicense, const char *curtime, char *buf)
{
    char first[1024], line[1024];
    FILE *f = fopen(RECORD, "r");
    if (f == NULL) return -1;
    char *date = fgets(first, sizeof first, f) != NULL ? strrchr(first, '|') : NULL;
    int err = date == NULL;
    if (!err)
    {
        *date++ = '\0';
        date[strcspn(date, "\n")] = '\0';
        err = strcmp(first, slicense) != 0 || strcmp(date, curtime) > 0;
    }
    while (!err && fgets(line, sizeof line, f) != NULL)
    {
        line[strcspn(line, "\n")] = '\0';
        err = strcmp(line, curtime) > 0;
    }
    fclose(f);
    if (err) return -1;
    snprintf(buf, 64, "%s", date);
    return 0;
}
