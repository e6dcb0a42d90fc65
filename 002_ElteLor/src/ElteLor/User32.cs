/*
 * P/Invoke declarations for two user32.dll functions. GetForegroundWindow drives the screen-lock
 * check.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Builder;

namespace ElteLor;

public static class User32
{
    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool LockWorkStation();
}
