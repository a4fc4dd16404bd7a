/*
 * Switches the app between the Dark and Light themes by rewriting the Source of each merged
 * resource dictionary in place. It then records the chosen theme in CurrentTheme, which saves the
 * application settings and notifies bindings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RenvoFen.Managers.Theme
{
    public class ThemeManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as Dark, so calling Init(Theme.Dark) at startup rewrites no dictionaries.
        /// </summary>
        private Theme _currentTheme = Theme.Dark;
        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            internal set
            {
                _currentTheme = value;
                Properties.Settings.Default.Save();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentTheme"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init()
        {
            Init(CurrentTheme);
        }

        public void Init(Theme theme)
        {
            setTheme(theme);
        }

        private void setTheme(Theme theme)
        {
            // Only a real theme change touches the dictionaries, but every call still sets
            // CurrentTheme.
            if (theme != CurrentTheme)
            {
                for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
                {
                    string uri = Application.Current.Resources.MergedDictionaries[i].Source.ToString();

                    switch (theme)
                    {
                        case Theme.Dark:
                            if (uri.Contains("Light"))
                            {
                                // Every occurrence of the word in the URI is replaced, e.g. a
                                // Source ending in "Theme.Light.xaml" becomes "Theme.Dark.xaml".
                                uri = uri.Replace("Light", "Dark");
                            }
                            break;
                        case Theme.Light:
                            if (uri.Contains("Dark"))
                            {
                                uri = uri.Replace("Dark", "Light");
                            }
                            break;
                    }

                    // Assigning Source reloads the dictionary, so it is done only for URIs that
                    // actually changed.
                    if (Application.Current.Resources.MergedDictionaries[i].Source.ToString() != uri)
                    {
                        Application.Current.Resources.MergedDictionaries[i].Source = new Uri(uri, UriKind.RelativeOrAbsolute);
                    }
                }
            }

            CurrentTheme = theme;
        }
    }
}
