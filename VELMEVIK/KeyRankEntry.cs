/*
 * Holds one row of plain settable values; nothing keeps CountText or Rank consistent with Count,
 * so callers must set each one.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
namespace VELMEVIK
{
  public class KeyRankEntry
  {
    public uint Count { get; set; }
    public int Rank { get; set; }
    public string KeyName { get; set; }
    public string KeyNameFn { get; set; }
    public string CountText { get; set; }
  }
}
