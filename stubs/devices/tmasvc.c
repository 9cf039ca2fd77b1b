/* Stands in for TMASvc.dll, the vendor library through which LiveWireTransducer
 * (004_TransducerLib/src/Transducers/LiveWireTransducer.cs) reaches a LiveWire tool. Built as
 * libTMASvc.so, which Mono's DllImport("TMASvc.dll") finds next to the assembly. The tool's
 * memory is the image file named by the environment variable TMASVC_IMAGE: ReadToolMemory
 * loads it, WriteToolMemory stores it. Without a readable image no tool answers: the call
 * returns -1 and TMA_GetLastError gives 1. Multi-byte accessors use the host byte order. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static unsigned char s_Memory[32767];
static short s_Size, s_LastError, s_ComPort;
static unsigned short s_Pwm;
static unsigned char s_Cal;

static int InRange(short ofs, int len) { return ofs >= 0 && ofs + len <= (int)sizeof s_Memory; }

static FILE *OpenImage(const char *mode)
{
    const char *path = getenv("TMASVC_IMAGE");
    FILE *f = path ? fopen(path, mode) : NULL;
    s_LastError = f ? 0 : 1;
    return f;
}

short SetComPort(short comPort) { s_ComPort = comPort; return 0; }

short ReadToolMemory(void)
{
    FILE *f = OpenImage("rb");
    if (!f)
        return -1;
    s_Size = (short)fread(s_Memory, 1, sizeof s_Memory, f);
    fclose(f);
    return s_Size;
}

short WriteToolMemory(void)
{
    FILE *f = OpenImage("wb");
    if (!f)
        return -1;
    fwrite(s_Memory, 1, s_Size, f);
    fclose(f);
    return s_Size;
}

unsigned char GetByte(short ofs) { return InRange(ofs, 1) ? s_Memory[ofs] : 0; }

void SetByte(short ofs, unsigned char val)
{
    if (!InRange(ofs, 1))
        return;
    s_Memory[ofs] = val;
    if (ofs >= s_Size)
        s_Size = ofs + 1;
}

short GetShort(short ofs)
{
    short v = 0;
    if (InRange(ofs, 2))
        memcpy(&v, s_Memory + ofs, 2);
    return v;
}

void SetShort(short ofs, short val)
{
    if (InRange(ofs, 2))
        memcpy(s_Memory + ofs, &val, 2);
}

float GetFloat(short ofs)
{
    float v = 0;
    if (InRange(ofs, 4))
        memcpy(&v, s_Memory + ofs, 4);
    return v;
}

void SetFloat(short ofs, float val)
{
    if (InRange(ofs, 4))
        memcpy(s_Memory + ofs, &val, 4);
}

/* No force on the tool: the raw reading is the stored sw_offset (138). */
unsigned short TMA_GetMw(void) { return (unsigned short)GetShort(138); }

short TMA_GetLastError(void) { return s_LastError; }

short TMA_SetPWM(unsigned short pwm) { s_Pwm = pwm; return 0; }

short TMA_SetCal(unsigned char on) { s_Cal = on; return 0; }

/* The tool counter, big-endian in bytes 152-155. */
short TMA_SetCounter(int value)
{
    for (int i = 0; i < 4; i++)
        SetByte(152 + i, (unsigned char)(value >> (24 - 8 * i)));
    return 0;
}
