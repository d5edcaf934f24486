/* Stand-in for the card-reader driver library (nkidll) that ElveRel.Token318.NKI P/Invokes.
   It is a device: this plain stand-in reports that no reader is connected. nkiEnumDevices
   returns 52 (no more devices); every other call returns nkiNotConnected (0x03). */
typedef unsigned char u8;
typedef unsigned int u32;
#define NOT_CONNECTED 0x03

u8 nkiEnumDevices(int index, int flag, char *name) { if (name) name[0] = 0; return 52; }
u8 nkiGetDeviceType(const char *reader, int *flags) { return NOT_CONNECTED; }
u8 nkiCreateContext(u32 *ctx, u8 devType) { return NOT_CONNECTED; }
u8 nkiOpenSession(u32 ctx, const char *reader, u8 *arg) { return NOT_CONNECTED; }
u8 nkiGetCertSize(u32 ctx, u8 certNo, u32 *size) { return NOT_CONNECTED; }
u8 nkiGetCert(u32 ctx, u8 certNo, u8 *cert) { return NOT_CONNECTED; }
u8 nkiCloseSession(u32 ctx) { return NOT_CONNECTED; }
void nkiDestroyContext(u32 *ctx) { }
u8 nkiGetInfo(u32 ctx, void *info) { return NOT_CONNECTED; }
u8 nkiGetCryptoParams(u32 ctx, u8 mode, u8 *buf, u32 *size) { return NOT_CONNECTED; }
u8 nkiCheckPIN(u32 ctx, const char *pin) { return NOT_CONNECTED; }
u8 nkiInitHash(u32 ctx, u8 *iv, u8 *uz) { return NOT_CONNECTED; }
u8 nkiHashUpdate(u32 ctx, u8 *data, u32 len) { return NOT_CONNECTED; }
u8 nkiHashFinal(u32 ctx, u8 *digest) { return NOT_CONNECTED; }
u8 nkiInitDS(u32 ctx, u8 *arg) { return NOT_CONNECTED; }
u8 nkiDSLoadData(u32 ctx, u8 *data, int len) { return NOT_CONNECTED; }
u8 nkiSignFinal(u32 ctx, u8 *sign) { return NOT_CONNECTED; }
u8 nkiGetSessionKey(u32 ctx, u8 *key, u8 *kek, u8 *pub, u8 *arg) { return NOT_CONNECTED; }
u8 nkiInitCipher(u32 ctx, u8 *key, u8 *sync, u8 *uz) { return NOT_CONNECTED; }
u8 nkiDecrypt(u32 ctx, u8 *data, int len, int mode) { return NOT_CONNECTED; }
void nkiResetCipher(u32 ctx, u8 *arg) { }
u8 nkiGetMAC(u32 ctx, u8 *data, int len, u8 *mac) { return NOT_CONNECTED; }
