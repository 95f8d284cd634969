/*
 * Stand-in for user32.dll's SetWindowLong, which WaitWindowGUI calls when it loads to keep the
 * wait window off the taskbar. Mono on Linux has no user32 library and no taskbar style to set;
 * built as libuser32.so, it answers the call with 0, the previous value of a new window.
 */
int SetWindowLong(void *window, int index, int value)
{
    (void)window;
    (void)index;
    (void)value;
    return 0;
}
