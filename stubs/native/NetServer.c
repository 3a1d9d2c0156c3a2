/*
 * Stand-in for NetServer, the library that talks to the student devices over the network. The
 * devices are not here: the server hands back a handle and accepts every call, and no device ever
 * connects, so the callbacks it is given are never called. Only the entry points the program
 * calls are exported (Cdecl).
 */
#include <stdint.h>
#include <wchar.h>

#define EXPORT __declspec(dllexport)

EXPORT uint32_t CreateServer(uint16_t port, void *fnConnect, void *fnDisconnect, void *fnRecv, void *userdata)
{
    (void)port; (void)fnConnect; (void)fnDisconnect; (void)fnRecv; (void)userdata;
    return 1;
}

EXPORT void StartServer(uint32_t srv) { (void)srv; }

EXPORT void SetServerInfo(uint32_t srv, const wchar_t *servInfo) { (void)srv; (void)servInfo; }

EXPORT void CloseServer(uint32_t srv) { (void)srv; }

EXPORT void StartBroadcastInformation(const wchar_t *info, uint16_t dstPort) { (void)info; (void)dstPort; }

EXPORT void StopBroadcastInformation(void) { }

/* dst, cmd and msg are UTF-8; dst of SendToMany2 is a JSON array of device ids. */
EXPORT void SendToOne2(uint32_t srv, const char *dst, const char *cmd, const char *msg, uint64_t src, const void *data, int32_t len)
{
    (void)srv; (void)dst; (void)cmd; (void)msg; (void)src; (void)data; (void)len;
}

EXPORT void SendToAll2(uint32_t srv, const char *except, const char *cmd, const char *msg, uint64_t src, const void *data, int32_t len)
{
    (void)srv; (void)except; (void)cmd; (void)msg; (void)src; (void)data; (void)len;
}

EXPORT void SendToMany2(uint32_t srv, const char *dst, const char *cmd, const char *msg, uint64_t src, const void *data, int32_t len)
{
    (void)srv; (void)dst; (void)cmd; (void)msg; (void)src; (void)data; (void)len;
}

EXPORT void Disconnect(uint32_t srv, uint64_t cli) { (void)srv; (void)cli; }
