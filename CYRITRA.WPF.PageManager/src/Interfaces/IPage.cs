namespace CYRITRA.WPF.PageManager.Interfaces
{
  /// <summary>
  /// A page that PageManager hands out; ReadOnly is set on every request.
  /// </summary>
  public interface IPage
  {
    bool ReadOnly { get; set; }
  }
}
