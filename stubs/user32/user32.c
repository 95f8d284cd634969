/*
 * Stand-in for user32.dll's GetWindowLong and SetWindowLong, which WaitWindowGUI calls when it
 * loads to add the tool-window flag that keeps the wait window off the taskbar. Mono on Linux has
 * no user32 library and no taskbar style to set; built as libuser32.so, it keeps each window's
 * values in a small table, so GetWindowLong reads what SetWindowLong last stored (0 for a new
 * window) and SetWindowLong answers with the previous value.
 */
#define SLOTS 64

static struct { void *window; int index; int value; } slots[SLOTS];
static int used;

static int *find(void *window, int index, int add)
{
    for (int i = 0; i < used; i++)
        if (slots[i].window == window && slots[i].index == index)
            return &slots[i].value;
    if (!add)
        return 0;
    int i = used < SLOTS ? used++ : 0;
    slots[i].window = window;
    slots[i].index = index;
    slots[i].value = 0;
    return &slots[i].value;
}

int GetWindowLong(void *window, int index)
{
    int *value = find(window, index, 0);
    return value ? *value : 0;
}

int SetWindowLong(void *window, int index, int value)
{
    int *slot = find(window, index, 1);
    int previous = *slot;
    *slot = value;
    return previous;
}
