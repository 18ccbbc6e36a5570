/* Stand-in for Windows' user32.dll, built as libuser32.so beside the launcher so that Mono
 * resolves Native's DllImports. It holds exactly the functions Native declares: no game window
 * is ever in the foreground, and hotkey registration is accepted but never fires. */
#include <stdint.h>

int IsWindowVisible(void *window) { return window != 0; }
void *GetForegroundWindow(void) { return 0; }
uint32_t GetWindowThreadProcessId(void *window, uint32_t *process) { *process = 0; return 0; }
int GetWindowRect(void *window, int32_t rect[4]) { rect[0] = rect[1] = rect[2] = rect[3] = 0; return 0; }
int RegisterHotKey(void *window, int id, int modifiers, int key) { return 1; }
int UnregisterHotKey(void *window, int id) { return 1; }
