/*
 * Stand-in for the native SpeechHelper speech component (Init/Speak/Stop/Close). There is no
 * sound card here: each call is reported as one line on standard output, and also appended to
 * the file that SPEECHHELPER_LOG names, if set, so that tests can read back what was spoken.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "utf16.h"

static void report(const char *line)
{
    printf("[SpeechHelper] %s\n", line);
    fflush(stdout);
    const char *log = getenv("SPEECHHELPER_LOG");
    if (log && *log)
    {
        FILE *f = fopen(log, "a");
        if (f)
        {
            fprintf(f, "%s\n", line);
            fclose(f);
        }
    }
}

int Init(const uint16_t *path)
{
    char *p = utf16_to_utf8(path);
    char *line = malloc(strlen(p) + 8);
    sprintf(line, "Init %s", p);
    report(line);
    free(line);
    free(p);
    return 1;
}

void Speak(const uint16_t *text, int interrupt)
{
    char *t = utf16_to_utf8(text);
    char *line = malloc(strlen(t) + 16);
    sprintf(line, "Speak %d %s", interrupt ? 1 : 0, t);
    report(line);
    free(line);
    free(t);
}

void Stop(void)
{
    report("Stop");
}

void Close(void)
{
    report("Close");
}
