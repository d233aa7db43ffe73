/* Stand-in for the console window functions of kernel32.dll and user32.dll, Mono builds only,
   mapped by stubs/mono.exe.config. There is no console window here: this keeps its state and
   tells on stderr whether it is shown or hidden. */
#include <stdint.h>
#include <stdio.h>

static intptr_t console_window = 0;
static int console_visible = 0;

int AllocConsole(void)
{
    if (console_window != 0)
    {
        return 0;
    }
    console_window = 1;
    console_visible = 1;
    fprintf(stderr, "Console window: allocated and shown\n");
    return 1;
}

intptr_t GetConsoleWindow(void)
{
    return console_window;
}

int ShowWindow(intptr_t window, int command)
{
    int was_visible = console_visible;
    console_visible = (command != 0);
    fprintf(stderr, "Console window: %s\n", console_visible ? "shown" : "hidden");
    return was_visible;
}
