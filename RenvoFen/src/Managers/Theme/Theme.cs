namespace RenvoFen.Managers.Theme
{
    /// <summary>
    /// The name of each theme is the word that ThemeManager swaps in the theme dictionaries' URIs.
    /// </summary>
    public enum Theme
    {
        Light,
        Dark
    }
}
