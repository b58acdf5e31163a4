/*
 * Stand-in for the taskbar's part of Windows' user32.dll, built into libuser32.so. The taskbar
 * belongs to a host program that these machines lack: FindWindow knows only the taskbar's window
 * class, Shell_TrayWnd, and SendMessage prints each message the taskbar gets as one line on
 * standard output and answers 0.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define TASKBAR_HANDLE ((intptr_t)0x10010)

intptr_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return lpClassName != NULL && strcmp(lpClassName, "Shell_TrayWnd") == 0 ? TASKBAR_HANDLE : 0;
}

int SendMessage(intptr_t hWnd, unsigned int Msg, int wParam, int lParam)
{
    printf("SendMessage hWnd=0x%lX Msg=0x%X wParam=%d lParam=%d\n", (long)hWnd, Msg, wParam, lParam);
    fflush(stdout);
    return 0;
}
