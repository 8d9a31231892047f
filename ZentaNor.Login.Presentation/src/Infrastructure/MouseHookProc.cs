/*
 * Callback shape taking an int code and two pointer-sized values, returning int.
 */
namespace ZentaNor.Login.Presentation.Infrastructure
{
    using System;

    public delegate int MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam);
}
