/* Stand-in for the security-key library CIPS.DLL: it exports the entry points ETokenNative
 * declares and reports no key, so every device call fails. */
#include <stdio.h>
typedef unsigned int u32;
typedef unsigned char u8;
#define E_NO_LIST 0xF0000005u
u32 ETEnum(u8 *c, u32 *n) { *n = 0; return E_NO_LIST; }
u32 ETOpen(u8 *c) { return E_NO_LIST; }
u32 ETClose(u8 *c) { return E_NO_LIST; }
u32 ETChangeDir(u8 *c, const char *p) { return E_NO_LIST; }
u32 ETEraseDir(u8 *c, const char *d) { return E_NO_LIST; }
u32 ETCreateDir(u8 *c, const char *d, u32 size, u32 flags) { return E_NO_LIST; }
u32 ETChangePin(u8 *c, u8 *o, u32 ol, u8 *n, u32 nl, u32 type, u8 tries) { return E_NO_LIST; }
u32 ETVerifyPin(u8 *c, u8 *p, u32 len, u32 type) { return E_NO_LIST; }
u32 ETCreateFile(u8 *c, const char *f, u32 size, u8 type) { return E_NO_LIST; }
u32 ETWriteFile(u8 *c, const char *f, u32 off, u8 *b, int len) { return E_NO_LIST; }
u32 ETExecute(u8 *c, const char *f, u8 *i, int il, u8 *o, int ol, u32 *ret) { return E_NO_LIST; }
u32 ETControl(u8 *c, u32 code, u8 *i, u32 il, u8 *o, u32 ol, u32 *ret) { return E_NO_LIST; }
u32 ETFormatErrorMessage(u32 st, char *msg, u32 len)
{
	if(msg && len) snprintf(msg, len, "No key (stand-in): 0x%08X", st);
	return 0;
}
