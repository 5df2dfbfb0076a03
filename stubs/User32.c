/* Stand-in for the two calls of Windows' User32.dll that the client makes. Mono maps User32.dll to a
   library of its own that lacks SetForegroundWindow; this libUser32.so, beside LantaVan.exe, wins.
   There is no window manager to ask, so each call reports success. */
int SetForegroundWindow(int hWnd)
{
    return 1;
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    return 1;
}
