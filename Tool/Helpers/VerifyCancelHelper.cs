/*
 * Declares a parameterless callback returning bool, and a struct pairing a dialog outcome with a
 * boolean flag.
 */
using System;
using System.Windows.Forms;

namespace Tool.Helpers
{
  public delegate bool VerifyCancelCallback();

  public struct VerifyCancelResult
  {
    public DialogResult DialogResult;
    public Boolean Result;
  }
}
