/*
 * Declares a delegate that takes an nint and an int size and returns a bool.
 */
using System;
using System.Windows.Forms;

internal delegate bool HookCallback(nint data, int size);
