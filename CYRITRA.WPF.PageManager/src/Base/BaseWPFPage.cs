/*
 * Base page type that PageManager discovers, carrying a ReadOnly flag set per lookup.
 */
using CYRITRA.WPF.PageManager.Interfaces;
using System.Windows.Controls;

namespace CYRITRA.WPF.PageManager.Base
{
  public class BaseWPFPage : Page, IPage
  {
    public bool ReadOnly { get; set; }

    public BaseWPFPage()
    {
    }
  }
}
