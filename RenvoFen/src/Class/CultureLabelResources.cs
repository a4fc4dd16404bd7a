using System.Collections.Generic;
using System.Globalization;

namespace RenvoFen.Class
{
    public static class CultureLabelResources
    {
        /// <summary>
        /// The cultures besides English (the neutral resources) that have a satellite Labels.resx;
        /// a culture goes in here when its translation is added. None yet.
        /// </summary>
        public static List<CultureInfo> SupportedCultures { get; } = new List<CultureInfo>();
    }
}
