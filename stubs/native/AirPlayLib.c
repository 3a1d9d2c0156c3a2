/*
 * Stand-in for AirPlayLib.dll, the AirPlay receiver behind screen mirroring. It accepts the calls
 * and reports the receiver as started; no sender ever connects, so the event callback is never
 * called (UTF-16 names, Cdecl).
 */
#include <wchar.h>

#define EXPORT __declspec(dllexport)

typedef void (*AirPlayEvent)(int playerId, int ev, void *data, int len, void *user);

EXPORT int AirPlay_Start(int num, const wchar_t *name, const wchar_t *id, AirPlayEvent fnEvent, void *user)
{
    (void)num; (void)name; (void)id; (void)fnEvent; (void)user;
    return 1;
}

EXPORT void AirPlay_Stop(void) { }
