/*
 * Stand-in for Windows' user32.dll under Mono on Linux, not the real library: it exports only
 * GetScrollInfo, which LokiForm calls, and reports every call as failed (returns 0), so that
 * LokiForm.OnkoVierityspalkkiAlhaalla falls back to its own answer. Built as libuser32.so beside
 * Hamlib_Mittari.exe by the build on non-Windows systems.
 */
int GetScrollInfo(void *hwnd, int fnBar, void *lpsi)
{
    return 0;
}
