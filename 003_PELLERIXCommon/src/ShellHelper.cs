/*
 * Splits a pointer-sized value, cast to 32 bits, into its upper and lower 16-bit halves.
 */
using System;

#nullable enable
namespace PELLERIX.Common;

internal static class ShellHelper
{
  public static uint HiWord(IntPtr ptr)
  {
    return ((uint) ptr & 2147483648U) == 2147483648U ? (uint) ptr >> 16 : (uint) ptr >> 16 & ushort.MaxValue;
  }

  public static uint LoWord(IntPtr ptr) => (uint) ptr & ushort.MaxValue;
}
