/* 替身：代替 Windows 的 User32.dll PostMessage (此機器沒有 Windows)。
   不送出視窗訊息，只印出一行四個參數，回傳 1 (已送出)。 */
#include <stdio.h>

int PostMessage(void *hWnd, int msg, int wParam, int lParam)
{
    printf("PostMessage hWnd=%p msg=%d wParam=%d lParam=%d\n", hWnd, msg, wParam, lParam);
    fflush(stdout);
    return 1;
}
