/*
 * Stand-in for the one user32 function the mod calls, MessageBox (UTF-16). It shows caption and
 * text on standard output; for MB_YESNO it reads the answer as one line of standard input, byte
 * by byte so that nothing after that line is consumed.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "utf16.h"

#define MB_TYPEMASK 0x0000000F
#define MB_YESNO 0x00000004
#define IDOK 1
#define IDYES 6
#define IDNO 7

int MessageBox(void *hWnd, const uint16_t *text, const uint16_t *caption, unsigned int type)
{
    (void)hWnd;
    char *t = utf16_to_utf8(text), *c = utf16_to_utf8(caption);
    printf("[MessageBox] %s: %s\n", c, t);
    free(t);
    free(c);
    if ((type & MB_TYPEMASK) != MB_YESNO)
    {
        fflush(stdout);
        return IDOK;
    }
    printf("[MessageBox] (y/n) ");
    fflush(stdout);

    char answer[64];
    size_t n = 0;
    char ch;
    while (read(0, &ch, 1) == 1 && ch != '\n')
    {
        if (n < sizeof(answer) - 1 && ch != '\r')
            answer[n++] = ch;
    }
    answer[n] = 0;
    printf("%s\n", answer);
    fflush(stdout);
    return strcasecmp(answer, "y") == 0 || strcasecmp(answer, "yes") == 0 ? IDYES : IDNO;
}
