/*
 * Holds a single shared culture for the Labels and Messages resource classes: setting
 * CurrentCulture on Instance sets both classes' Culture and then raises PropertyChanged, so
 * bindings that listen can read their texts again.
 */
using System.ComponentModel;
using System.Globalization;
using RenvoFen.Resources;

namespace RenvoFen.Class.WpfLocalizationWithMultipleResourceManagers
{
    /// <summary>
    /// The one culture that the Labels and Messages resources are read in.
    /// </summary>
    public class TranslationSource : INotifyPropertyChanged
    {
        public static TranslationSource Instance { get; } = new TranslationSource();

        public event PropertyChangedEventHandler PropertyChanged;

        private CultureInfo currentCulture;
        public CultureInfo CurrentCulture
        {
            get { return currentCulture; }
            set
            {
                currentCulture = value;
                Labels.Culture = value;
                Messages.Culture = value;
                // Both resource classes are switched before the event fires, so handlers already
                // read texts in the new culture.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentCulture"));
            }
        }
    }
}
