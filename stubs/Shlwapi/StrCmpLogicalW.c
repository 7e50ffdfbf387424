/* Stand-in for StrCmpLogicalW of Windows' Shlwapi.dll, which Linux lacks: built into libShlwapi.so,
   which Mono loads for FileNameSort's DllImport("Shlwapi.dll"). Runs of digits compare as numbers,
   other characters case-insensitively; returns -1, 0 or 1. */
#include <wctype.h>

static int is_digit(unsigned short c)
{
    return c >= '0' && c <= '9';
}

int StrCmpLogicalW(const unsigned short *a, const unsigned short *b)
{
    while (*a && *b)
    {
        if (is_digit(*a) && is_digit(*b))
        {
            int la = 0, lb = 0, diff = 0;
            while (*a == '0') a++;
            while (*b == '0') b++;
            /* the longer run of significant digits is the larger number; else the first digit that differs */
            for (; is_digit(a[la]) && is_digit(b[la]); la++)
                if (!diff && a[la] != b[la]) diff = a[la] < b[la] ? -1 : 1;
            for (lb = la; is_digit(b[lb]); lb++);
            for (; is_digit(a[la]); la++);
            if (la != lb) return la < lb ? -1 : 1;
            if (diff) return diff;
            a += la;
            b += lb;
        }
        else
        {
            wint_t ca = towlower(*a), cb = towlower(*b);
            if (ca != cb) return ca < cb ? -1 : 1;
            a++;
            b++;
        }
    }
    return *a ? 1 : *b ? -1 : 0;
}
