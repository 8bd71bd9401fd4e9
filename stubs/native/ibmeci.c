/*
 * Stand-in for the native ECI text-to-speech engine (ibmeci). It exports the eci* functions
 * that IBM.ECI.NativeMethods declares, with the SDK's numbers, keeps the engine's own state
 * (parameters, 16 voice slots, input buffer, errors, output) itself and hands the synthesis on
 * to espeak-ng.
 *
 * Voice parameters mapped onto espeak-ng: speed (rate), volume, pitch baseline (pitch), pitch
 * fluctuation (range) and gender (a female variant). Head size, roughness and breathiness have
 * no counterpart: they are kept and read back, but not heard.
 *
 * Output: a 16-bit mono WAV file at the engine's sample rate, or the "device". There is no sound
 * card, so the device takes the samples at the pace of playback and discards them.
 */
#include <espeak-ng/speak_lib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define ECI_SYNTHERROR 0x00000010
#define ECI_DEVICEERROR 0x00000020
#define ECI_PARAMETERERROR 0x00000080

enum { eciSynthMode, eciInputType, eciTextMode, eciDictionary, eciSampleRate = 5,
       eciWantPhonemeIndices = 7, eciRealWorldUnits, eciLanguageDialect, eciNumberMode,
       eciWantWordIndex = 12, eciNumDeviceBlocks, eciSizeDeviceBlocks, eciNumPrerollDeviceBlocks,
       eciSizePrerollDeviceBlocks, eciNumParams };
enum { eciGender, eciHeadSize, eciPitchBaseline, eciPitchFluctuation, eciRoughness,
       eciBreathiness, eciSpeed, eciVolume, eciNumVoiceParams };
enum { eciWaveformBuffer, eciPhonemeBuffer, eciIndexReply, eciPhonemeIndexReply, eciWordIndexReply };
enum { eciDataNotProcessed, eciDataProcessed, eciDataAbort };

typedef int (*ECICallback)(void *hEngine, int msg, long lParam, void *pData);

#define VOICE_SLOTS 16
#define NAME_LENGTH 30

typedef struct
{
    char name[NAME_LENGTH + 1];
    int values[eciNumVoiceParams];
} Voice;

/* The SDK's preset voices, slots 1 to 8: gender, head size, pitch baseline, pitch fluctuation,
   roughness, breathiness, speed, volume. */
static const Voice presets[8] = {
    { "Adult Male 1", { 0, 50, 65, 30, 0, 0, 50, 92 } },
    { "Adult Female 1", { 1, 50, 81, 30, 0, 50, 50, 95 } },
    { "Child 1", { 1, 22, 93, 35, 0, 0, 50, 95 } },
    { "Adult Male 2", { 0, 86, 56, 47, 0, 0, 50, 93 } },
    { "Adult Male 3", { 0, 50, 69, 34, 0, 0, 70, 92 } },
    { "Adult Female 2", { 1, 56, 89, 35, 0, 40, 70, 95 } },
    { "Elderly Female 1", { 1, 45, 68, 30, 3, 40, 50, 90 } },
    { "Elderly Male 1", { 0, 30, 61, 44, 18, 0, 50, 90 } },
};

static const int voiceMax[eciNumVoiceParams] = { 1, 100, 100, 100, 100, 100, 250, 100 };

/* Dialects with an espeak-ng voice; the others have none, and eciNewEx gives a null handle. */
static const struct { int dialect; const char *voice; } dialects[] = {
    { 0x00010000, "en-us" }, { 0x00010001, "en" }, { 0x00020000, "es" },
    { 0x00020001, "es-419" }, { 0x00030000, "fr" }, { 0x00040000, "de" }, { 0x00050000, "it" },
    { 0x00060000, "cmn" }, { 0x00060100, "cmn-latn-pinyin" }, { 0x00060800, "cmn" },
    { 0x00070000, "pt-br" }, { 0x00080000, "ja" }, { 0x00080800, "ja" }, { 0x00090000, "fi" },
    { 0x000A0000, "ko" },
};

static const int sampleRates[3] = { 8000, 11025, 22050 };

typedef struct
{
    int params[eciNumParams];
    Voice voices[VOICE_SLOTS];
    char *input;
    size_t inputLength;
    int status;
    char outputFile[1024];
    ECICallback callback;
    void *callbackData;

    pthread_t thread;
    int threadRunning;
    volatile int speaking, stopRequested, paused;
    char *text;
    FILE *wav;
    long wavSamples;
    double resamplePos, step;
    long inputIndex;
    short lastSample;
    struct timespec start;
    double pausedSeconds;
} Engine;

static pthread_mutex_t espeakLock = PTHREAD_MUTEX_INITIALIZER;
/* espeak-ng's one-time start-up has a lock of its own: espeakLock is held through a whole speech. */
static pthread_mutex_t startLock = PTHREAD_MUTEX_INITIALIZER;
static int espeakRate = 0;

static const char *dialect_voice(int dialect)
{
    for (size_t i = 0; i < sizeof(dialects) / sizeof(dialects[0]); i++)
        if (dialects[i].dialect == dialect)
            return dialects[i].voice;
    return NULL;
}

static double now_seconds(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

int eciClearInput(void *h);

static void defaults(Engine *e, int dialect)
{
    static const int params[eciNumParams] = { 0, 1, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 8, 4096, 0, 0 };
    memcpy(e->params, params, sizeof(params));
    e->params[eciLanguageDialect] = dialect;
    memset(e->voices, 0, sizeof(e->voices));
    memcpy(e->voices[0].values, presets[0].values, sizeof(presets[0].values));
    for (int i = 0; i < 8; i++)
        e->voices[i + 1] = presets[i];
    for (int i = 9; i < VOICE_SLOTS; i++)
        memcpy(e->voices[i].values, presets[0].values, sizeof(presets[0].values));
    eciClearInput(e);
    e->status = 0;
    e->outputFile[0] = 0;
}

static int espeak_ready(void)
{
    pthread_mutex_lock(&startLock);
    if (espeakRate == 0)
        espeakRate = espeak_Initialize(AUDIO_OUTPUT_SYNCHRONOUS, 100, NULL,
                                       espeakINITIALIZE_PHONEME_EVENTS | espeakINITIALIZE_DONT_EXIT);
    pthread_mutex_unlock(&startLock);
    return espeakRate > 0;
}

/* Output of one sample at the engine's rate: to the WAV file, or to the paced device. */
static void emit(Engine *e, short s)
{
    if (e->wav)
        fwrite(&s, sizeof(s), 1, e->wav);
    e->wavSamples++;
}

static void pace(Engine *e)
{
    if (e->wav)
        return;
    double due = (double)e->wavSamples / sampleRates[e->params[eciSampleRate]];
    for (;;)
    {
        double elapsed = now_seconds() - e->start.tv_sec - e->start.tv_nsec / 1e9 - e->pausedSeconds;
        if (elapsed >= due || e->stopRequested)
            return;
        usleep((useconds_t)((due - elapsed) * 1e6 < 20000 ? (due - elapsed) * 1e6 : 20000));
    }
}

static int synth_callback(short *wav, int count, espeak_EVENT *events)
{
    Engine *e = (Engine *)events[0].user_data;
    for (espeak_EVENT *ev = events; ev->type != espeakEVENT_LIST_TERMINATED; ev++)
    {
        int message = -1;
        if (ev->type == espeakEVENT_WORD && e->params[eciWantWordIndex])
            message = eciWordIndexReply;
        else if (ev->type == espeakEVENT_PHONEME && e->params[eciWantPhonemeIndices])
            message = eciPhonemeIndexReply;
        if (message >= 0 && e->callback &&
            e->callback(e, message, ev->text_position, e->callbackData) == eciDataAbort)
            e->stopRequested = 1;
    }
    /* Linear resampling from espeak-ng's rate to the engine's sample rate. */
    for (int i = 0; i < count && wav; i++, e->inputIndex++)
    {
        while (e->resamplePos <= e->inputIndex)
        {
            double frac = e->resamplePos - (e->inputIndex - 1);
            emit(e, (short)(e->lastSample + (wav[i] - e->lastSample) * frac));
            e->resamplePos += e->step;
        }
        e->lastSample = wav[i];
    }
    while (e->paused && !e->stopRequested)
    {
        double t = now_seconds();
        usleep(10000);
        e->pausedSeconds += now_seconds() - t;
    }
    pace(e);
    return e->stopRequested ? 1 : 0;
}

static void write_wav_header(FILE *f, int rate, long samples)
{
    uint32_t dataBytes = (uint32_t)(samples * 2), riff = 36 + dataBytes, fmtSize = 16;
    uint32_t rate32 = (uint32_t)rate, byteRate = (uint32_t)rate * 2;
    uint16_t pcm = 1, channels = 1, align = 2, bits = 16;
    fseek(f, 0, SEEK_SET);
    fwrite("RIFF", 1, 4, f);
    fwrite(&riff, 4, 1, f);
    fwrite("WAVEfmt ", 1, 8, f);
    fwrite(&fmtSize, 4, 1, f);
    fwrite(&pcm, 2, 1, f);
    fwrite(&channels, 2, 1, f);
    fwrite(&rate32, 4, 1, f);
    fwrite(&byteRate, 4, 1, f);
    fwrite(&align, 2, 1, f);
    fwrite(&bits, 2, 1, f);
    fwrite("data", 1, 4, f);
    fwrite(&dataBytes, 4, 1, f);
}

static void *speak_thread(void *arg)
{
    Engine *e = (Engine *)arg;
    Voice *v = &e->voices[0];
    char voiceName[64];
    snprintf(voiceName, sizeof(voiceName), "%s%s", dialect_voice(e->params[eciLanguageDialect]),
             v->values[eciGender] ? "+f2" : "");

    pthread_mutex_lock(&espeakLock);
    espeak_SetSynthCallback(synth_callback);
    espeak_SetVoiceByName(voiceName);
    int rate = 80 + v->values[eciSpeed] * 2;
    espeak_SetParameter(espeakRATE, rate > espeakRATE_MAXIMUM ? espeakRATE_MAXIMUM : rate, 0);
    espeak_SetParameter(espeakVOLUME, v->values[eciVolume], 0);
    espeak_SetParameter(espeakPITCH, v->values[eciPitchBaseline], 0);
    espeak_SetParameter(espeakRANGE, v->values[eciPitchFluctuation], 0);
    e->step = (double)espeakRate / sampleRates[e->params[eciSampleRate]];
    e->resamplePos = 0;
    e->inputIndex = 0;
    e->lastSample = 0;
    e->pausedSeconds = 0;
    clock_gettime(CLOCK_MONOTONIC, &e->start);
    espeak_Synth(e->text, strlen(e->text) + 1, 0, POS_CHARACTER, 0, espeakCHARS_AUTO, NULL, e);
    pthread_mutex_unlock(&espeakLock);

    if (e->wav)
    {
        write_wav_header(e->wav, sampleRates[e->params[eciSampleRate]], e->wavSamples);
        fclose(e->wav);
        e->wav = NULL;
    }
    free(e->text);
    e->text = NULL;
    e->speaking = 0;
    return NULL;
}

static void join(Engine *e)
{
    if (e->threadRunning)
    {
        pthread_join(e->thread, NULL);
        e->threadRunning = 0;
    }
}

void *eciNewEx(int dialect)
{
    if (!dialect_voice(dialect) || !espeak_ready())
        return NULL;
    Engine *e = calloc(1, sizeof(Engine));
    defaults(e, dialect);
    return e;
}

void *eciNew(void)
{
    return eciNewEx(0x00010000);
}

int eciStop(void *h)
{
    Engine *e = (Engine *)h;
    e->stopRequested = 1;
    join(e);
    e->stopRequested = 0;
    e->paused = 0;
    return 1;
}

void *eciDelete(void *h)
{
    if (h)
    {
        eciStop(h);
        free(((Engine *)h)->input);
        free(h);
    }
    return NULL;
}

int eciClearInput(void *h)
{
    Engine *e = (Engine *)h;
    e->inputLength = 0;
    if (e->input)
        e->input[0] = 0;
    return 1;
}

int eciReset(void *h)
{
    Engine *e = (Engine *)h;
    eciStop(e);
    defaults(e, 0x00010000);
    return 1;
}

void eciVersion(char *buffer)
{
    strcpy(buffer, "6.1 (stand-in on espeak-ng)");
}

int eciProgStatus(void *h)
{
    return ((Engine *)h)->status;
}

void eciErrorMessage(void *h, char *buffer)
{
    Engine *e = (Engine *)h;
    buffer[0] = 0;
    if (e->status == 0)
        strcpy(buffer, "No error");
    if (e->status & ECI_SYNTHERROR)
        strcat(buffer, "Synthesis error: the output file cannot be written. ");
    if (e->status & ECI_DEVICEERROR)
        strcat(buffer, "Device error: no such output device. ");
    if (e->status & ECI_PARAMETERERROR)
        strcat(buffer, "Parameter error: bad parameter or value. ");
}

void eciClearErrors(void *h)
{
    ((Engine *)h)->status = 0;
}

int eciGetParam(void *h, int param)
{
    Engine *e = (Engine *)h;
    if (param < 0 || param >= eciNumParams || param == 4 || param == 6 || param == 11)
        return -1;
    return e->params[param];
}

int eciSetParam(void *h, int param, int value)
{
    Engine *e = (Engine *)h;
    int previous = eciGetParam(h, param);
    int ok = previous >= 0 && value >= 0;
    if (ok && param == eciLanguageDialect)
        ok = dialect_voice(value) != NULL;
    else if (ok && param == eciSampleRate)
        ok = value <= 2;
    else if (ok && param == eciTextMode)
        ok = value <= 3;
    else if (ok && param < eciNumDeviceBlocks)
        ok = value <= 1;
    if (!ok)
    {
        e->status |= ECI_PARAMETERERROR;
        return -1;
    }
    e->params[param] = value;
    return previous;
}

int eciCopyVoice(void *h, int from, int to)
{
    Engine *e = (Engine *)h;
    if (from < 0 || from >= VOICE_SLOTS || to < 0 || to >= VOICE_SLOTS)
        return 0;
    e->voices[to] = e->voices[from];
    return 1;
}

int eciGetVoiceName(void *h, int voice, char *buffer)
{
    Engine *e = (Engine *)h;
    if (voice < 0 || voice >= VOICE_SLOTS)
        return 0;
    strcpy(buffer, e->voices[voice].name);
    return 1;
}

int eciGetVoiceParam(void *h, int voice, int param)
{
    Engine *e = (Engine *)h;
    if (voice < 0 || voice >= VOICE_SLOTS || param < 0 || param >= eciNumVoiceParams)
        return -1;
    return e->voices[voice].values[param];
}

int eciSetVoiceParam(void *h, int voice, int param, int value)
{
    Engine *e = (Engine *)h;
    int previous = eciGetVoiceParam(h, voice, param);
    if (previous < 0 || value < 0 || value > voiceMax[param])
    {
        e->status |= ECI_PARAMETERERROR;
        return -1;
    }
    e->voices[voice].values[param] = value;
    return previous;
}

int eciAddText(void *h, const char *text)
{
    Engine *e = (Engine *)h;
    if (!text)
        return 0;
    size_t n = strlen(text);
    char *grown = realloc(e->input, e->inputLength + n + 2);
    if (!grown)
        return 0;
    e->input = grown;
    if (e->inputLength)
        e->input[e->inputLength++] = ' ';
    memcpy(e->input + e->inputLength, text, n + 1);
    e->inputLength += n;
    return 1;
}

int eciSynthesize(void *h)
{
    Engine *e = (Engine *)h;
    join(e);
    if (e->outputFile[0])
    {
        e->wav = fopen(e->outputFile, "wb");
        if (!e->wav)
        {
            e->status |= ECI_SYNTHERROR;
            return 0;
        }
        write_wav_header(e->wav, sampleRates[e->params[eciSampleRate]], 0);
    }
    e->text = strdup(e->input ? e->input : "");
    eciClearInput(e);
    e->wavSamples = 0;
    e->stopRequested = 0;
    e->speaking = 1;
    e->threadRunning = 1;
    pthread_create(&e->thread, NULL, speak_thread, e);
    return 1;
}

int eciSpeaking(void *h)
{
    return ((Engine *)h)->speaking;
}

int eciSynchronize(void *h)
{
    join((Engine *)h);
    return 1;
}

int eciSetOutputFilename(void *h, const char *filename)
{
    Engine *e = (Engine *)h;
    if (!filename || strlen(filename) >= sizeof(e->outputFile))
        return 0;
    strcpy(e->outputFile, filename);
    return 1;
}

int eciSetOutputDevice(void *h, int device)
{
    Engine *e = (Engine *)h;
    /* The stand-in has one device, 0, which the default (-1) also names. */
    if (device < -1 || device > 0)
    {
        e->status |= ECI_DEVICEERROR;
        return 0;
    }
    e->outputFile[0] = 0;
    return 1;
}

int eciPause(void *h, int on)
{
    ((Engine *)h)->paused = on != 0;
    return 1;
}

void eciRegisterCallback(void *h, ECICallback callback, void *data)
{
    Engine *e = (Engine *)h;
    e->callback = callback;
    e->callbackData = data;
}

int eciTestPhrase(void *h)
{
    Engine *e = (Engine *)h;
    eciClearInput(e);
    eciAddText(e, "This is a test of the speech engine.");
    return eciSynthesize(e);
}
