/*
 * An exception type carrying either no message or a caller-supplied message.
 */
using System;

#nullable enable
namespace PELLERIX.Common;

public class ShellContextMenuException : Exception
{
  public ShellContextMenuException()
  {
  }

  public ShellContextMenuException(string message)
    : base(message)
  {
  }
}
