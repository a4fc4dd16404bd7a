/*
 * Keeps a name-to-type registry of every BaseWPFPage type in the loaded assemblies and hands out
 * one cached instance per name. Lookups create the page on first request and reuse it until the
 * cache is cleared.
 */
using System;
using System.Collections;
using System.Linq;
using CYRITRA.WPF.PageManager.Base;

namespace CYRITRA.WPF.PageManager
{
public class PageManager : IDisposable
{
  protected Hashtable availablePages { get; set; } = new Hashtable();
  protected Hashtable openedPage { get; set; } = new Hashtable();

  public PageManager(){

            Type type = typeof(BaseWPFPage);
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => type.IsAssignableFrom(p) );
            // Keys are simple type names, so two types sharing a Name make Add throw.
            types?.ToList().ForEach(p => availablePages.Add(p.Name, p));

  }

  public void Dispose()
  {
    availablePages.Clear();
    openedPage.Clear();
    GC.Collect();
    GC.WaitForPendingFinalizers();
  }

  public T GetPage<T>(string name) where T : BaseWPFPage
  {
    return GetPage<T>(name, false);
  }

  public T GetPage<T>(string name, bool isreadOnly) where T : BaseWPFPage
  {
    T Page = default(T);
    BaseWPFPage p = GetPage(name, isreadOnly);

    // If the page is of some other type, the result is null instead of an exception.
    if (p != null && typeof(T).IsAssignableFrom(p.GetType()))
    {
      Page = (T)p;
    }

    return Page;
  }

  public BaseWPFPage GetPage(string name)
  {
    return GetPage(name, false);
  }

  public BaseWPFPage GetPage(string name, bool isreadOnly)
  {
    BaseWPFPage Page = null;

    // If the name is unknown, creation is skipped and the method returns null.
    if (!openedPage.ContainsKey(name) && availablePages.ContainsKey(name))
    {
      object page = Activator.CreateInstance((Type)availablePages[name]);
      openedPage.Add(name, page);
    }

    if (openedPage.ContainsKey(name))
    {
      Page = (BaseWPFPage)openedPage[name];
      // The flag is overwritten on every lookup, so it reflects only the latest caller.
      Page.ReadOnly = isreadOnly;
    }

    return Page;
  }

  public void ClearOpenedPage()
  {
    // After clearing, the next lookup builds a fresh instance.
    openedPage.Clear();
    GC.Collect();
    GC.WaitForPendingFinalizers();
  }
}
}
