/*
 * Stand-in for winmm.dll and for a KSP-100 plugged in by USB; not the real library nor the real device.
 * It has the winmm MIDI functions that MIDIIn and MIDIOut call, one input and one output port, both named
 * "KSP-100", and a device behind them that answers the protocol that Form1.cs speaks. Replies go into a
 * buffer queued on the open input port, then to its callback, as winmm delivers them.
 * Settings: KSP100_MODE = update (default), main (answers the identity request in normal mode only),
 * busy (as update, but the output ahead of the device is held by another program and the ports are named
 * "2- KSP-100", as Windows names a second such device) or none (no MIDI ports); KSP100_ROM_DIR = where a
 * written image goes (<tag>.bin), else the working directory.
 * Build: gcc -shared -fPIC -pthread -o stubs/libwinmm.so stubs/winmm.c
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint32_t UINT;
typedef uintptr_t DWORD_PTR;

typedef struct midihdr {
    unsigned char *lpData;
    UINT dwBufferLength;
    UINT dwBytesRecorded;
    DWORD_PTR dwUser;
    UINT dwFlags;
    struct midihdr *lpNext;
    DWORD_PTR reserved;
    UINT dwOffset;
    DWORD_PTR dwReserved[8];
} MIDIHDR;

/* The head shared by MIDIINCAPSA and MIDIOUTCAPSA. */
typedef struct {
    uint16_t wMid, wPid;
    UINT vDriverVersion;
    char szPname[32];
} CAPSHEAD;

typedef void (*MIDIINPROC)(void *hMidiIn, UINT wMsg, DWORD_PTR dwInstance, DWORD_PTR dwParam1, DWORD_PTR dwParam2);

#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_ALLOCATED 4
#define MMSYSERR_INVALHANDLE 5
#define MHDR_DONE 1
#define MHDR_PREPARED 2
#define MHDR_INQUEUE 4
#define MIM_LONGDATA 0x3C4
#define ACK 0x7F
#define NAK 0x7E
#define WAIT 0x7C

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char in_port, out_port; /* their addresses are the handles */
static int in_open, in_started, out_open;
static MIDIINPROC in_proc;
static DWORD_PTR in_instance;
static MIDIHDR *in_queue;

/* The device: the image being received, packed as it comes, and its 4-byte tag. */
static char tag[4];
static unsigned char packed[5 << 20], image[5 << 20];
static size_t packed_len;
static unsigned char next_sn;

static const char *mode(void)
{
    const char *m = getenv("KSP100_MODE");
    return m ? m : "update";
}

static UINT num_devs(void) { return strcmp(mode(), "none") ? 1 : 0; }
static int busy(void) { return !strcmp(mode(), "busy"); }

static UINT get_caps(DWORD_PTR id, UINT num, void *caps, UINT size)
{
    if (id >= num || size < sizeof(CAPSHEAD)) return MMSYSERR_BADDEVICEID;
    memset(caps, 0, size);
    strcpy(((CAPSHEAD *)caps)->szPname, !busy() ? "KSP-100" : id + 1 < num ? "Other MIDI Out" : "2- KSP-100");
    return 0;
}

/* The device sends a message: it fills the first queued input buffer and calls the port's callback. */
static void reply(const unsigned char *msg, UINT len)
{
    MIDIHDR *hdr;
    pthread_mutex_lock(&lock);
    hdr = in_open && in_started ? in_queue : NULL;
    if (hdr) {
        in_queue = hdr->lpNext;
        if (len > hdr->dwBufferLength) len = hdr->dwBufferLength;
        memcpy(hdr->lpData, msg, len);
        hdr->dwBytesRecorded = len;
        hdr->dwFlags = (hdr->dwFlags & ~MHDR_INQUEUE) | MHDR_DONE;
    }
    pthread_mutex_unlock(&lock);
    if (hdr) in_proc(&in_port, MIM_LONGDATA, in_instance, (DWORD_PTR)hdr, 0);
}

static void answer(unsigned char code)
{
    unsigned char msg[] = { 0xF0, 0x7E, 0x10, code, 0x00, 0xF7 };
    reply(msg, sizeof msg);
}

/* Unpacks the 7-bit groups (a byte of top bits, then up to 7 bytes) and writes <tag>.bin. */
static void write_image(void)
{
    char path[4096];
    const char *dir = getenv("KSP100_ROM_DIR");
    size_t i = 0, n = 0;
    int k, tag_len = 4;
    FILE *f;
    while (i < packed_len) {
        unsigned char top = packed[i++];
        for (k = 0; k < 7 && i < packed_len; k++)
            image[n++] = packed[i++] | (((top >> (6 - k)) & 1) << 7);
    }
    while (tag_len > 0 && tag[tag_len - 1] == ' ') tag_len--;
    snprintf(path, sizeof path, "%s/%.*s.bin", dir ? dir : ".", tag_len, tag);
    f = fopen(path, "wb");
    if (!f) return;
    fwrite(image, 1, n, f);
    fclose(f);
}

static void *memory_written(void *arg)
{
    sleep(1);
    answer(ACK);
    return arg;
}

static void device_receive(const unsigned char *m, UINT n)
{
    if (n < 6 || m[0] != 0xF0 || m[1] != 0x7E || m[2] != 0x10 || m[n - 1] != 0xF7) return;
    if (m[3] == 0x06 && m[4] == 0x01) {
        int main_mode = !strcmp(mode(), "main");
        unsigned char id[] = { 0xF0, 0x7E, 0x10, 0x06, 0x02, 0x41, 0x5A, main_mode, main_mode, main_mode ? 0x00 : 0x60,
                               0x00, 0x00, 0x00, 0x01, 0xF7 };
        reply(id, sizeof id);
    } else if (!strcmp(mode(), "main")) {
        return;
    } else if (m[3] == 0x07 && m[4] == 0x01 && n == 14) {
        memcpy(tag, m + 5, 4);
        packed_len = 0;
        next_sn = 0;
        answer(ACK);
    } else if (m[3] == 0x07 && m[4] == 0x02 && n >= 10) {
        UINT len = m[6] + 1u, i;
        unsigned char sum = 0;
        for (i = 1; i < n - 2; i++) sum ^= m[i];
        if (n != len + 9 || m[5] != next_sn || sum != m[n - 2] || packed_len + len > sizeof packed) {
            answer(NAK);
            return;
        }
        memcpy(packed + packed_len, m + 7, len);
        packed_len += len;
        next_sn = (next_sn + 1) & 0x7F;
        answer(ACK);
    } else if (m[3] == 0x7B) {
        pthread_t t;
        answer(WAIT);
        write_image();
        if (pthread_create(&t, NULL, memory_written, NULL) == 0) pthread_detach(t);
    }
}

UINT midiOutGetNumDevs(void) { return num_devs() + busy(); }
UINT midiInGetNumDevs(void) { return num_devs(); }
UINT midiOutGetDevCapsA(DWORD_PTR id, void *caps, UINT size) { return get_caps(id, midiOutGetNumDevs(), caps, size); }
UINT midiInGetDevCapsA(DWORD_PTR id, void *caps, UINT size) { return get_caps(id, num_devs(), caps, size); }

UINT midiOutOpen(void **handle, UINT id, DWORD_PTR callback, DWORD_PTR instance, UINT flags)
{
    if (id >= midiOutGetNumDevs()) return MMSYSERR_BADDEVICEID;
    if (out_open || id + 1 < midiOutGetNumDevs()) return MMSYSERR_ALLOCATED;
    out_open = 1;
    *handle = &out_port;
    return 0;
}

UINT midiOutClose(void *handle)
{
    if (handle != &out_port || !out_open) return MMSYSERR_INVALHANDLE;
    out_open = 0;
    return 0;
}

UINT midiOutPrepareHeader(void *handle, MIDIHDR *hdr, UINT size)
{
    hdr->dwFlags = (hdr->dwFlags | MHDR_PREPARED) & ~MHDR_DONE;
    return 0;
}

UINT midiOutUnprepareHeader(void *handle, MIDIHDR *hdr, UINT size)
{
    hdr->dwFlags &= ~MHDR_PREPARED;
    return 0;
}

UINT midiOutLongMsg(void *handle, MIDIHDR *hdr, UINT size)
{
    if (handle != &out_port || !out_open) return MMSYSERR_INVALHANDLE;
    device_receive(hdr->lpData, hdr->dwBufferLength);
    hdr->dwFlags |= MHDR_DONE;
    return 0;
}

UINT midiInOpen(void **handle, UINT id, MIDIINPROC callback, DWORD_PTR instance, UINT flags)
{
    if (id >= num_devs()) return MMSYSERR_BADDEVICEID;
    pthread_mutex_lock(&lock);
    if (in_open) {
        pthread_mutex_unlock(&lock);
        return MMSYSERR_ALLOCATED;
    }
    in_open = 1;
    in_started = 0;
    in_proc = callback;
    in_instance = instance;
    in_queue = NULL;
    pthread_mutex_unlock(&lock);
    *handle = &in_port;
    return 0;
}

UINT midiInPrepareHeader(void *handle, MIDIHDR *hdr, UINT size)
{
    hdr->dwFlags |= MHDR_PREPARED;
    return 0;
}

UINT midiInUnprepareHeader(void *handle, MIDIHDR *hdr, UINT size)
{
    hdr->dwFlags &= ~MHDR_PREPARED;
    return 0;
}

UINT midiInAddBuffer(void *handle, MIDIHDR *hdr, UINT size)
{
    MIDIHDR **tail;
    if (handle != &in_port || !in_open) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    hdr->lpNext = NULL;
    hdr->dwFlags = (hdr->dwFlags & ~MHDR_DONE) | MHDR_INQUEUE;
    for (tail = &in_queue; *tail; tail = &(*tail)->lpNext);
    *tail = hdr;
    pthread_mutex_unlock(&lock);
    return 0;
}

UINT midiInStart(void *handle)
{
    if (handle != &in_port || !in_open) return MMSYSERR_INVALHANDLE;
    in_started = 1;
    return 0;
}

/* Stops input and hands every queued buffer back, done and empty. */
UINT midiInReset(void *handle)
{
    if (handle != &in_port || !in_open) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&lock);
    for (; in_queue; in_queue = in_queue->lpNext) {
        in_queue->dwBytesRecorded = 0;
        in_queue->dwFlags = (in_queue->dwFlags & ~MHDR_INQUEUE) | MHDR_DONE;
    }
    in_started = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

UINT midiInClose(void *handle)
{
    if (handle != &in_port || !in_open) return MMSYSERR_INVALHANDLE;
    in_open = 0;
    return 0;
}
