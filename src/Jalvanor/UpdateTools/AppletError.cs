/*
 * Exception type that carries only a message, passed to System.Exception.
 */
using System;

namespace Jalvanor.UpdateTools
{
  public class AppletError : System.Exception
  {
    public AppletError(string message) : base(message) { }
  }
}
