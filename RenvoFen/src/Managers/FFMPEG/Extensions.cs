/*
 * Provides small stream, string and enum helpers used while building ffmpeg arguments.
 */
using System;
using System.Globalization;
using System.IO;

namespace RenvoFen.Managers.FFMPEG
{
    internal static class Extensions
    {
        #region Constants & Statics

        private const int BUFF_SIZE = 16384;

        #endregion

        /// <summary>
        /// Copies in chunks of up to BUFF_SIZE bytes until Read returns 0. The output is not
        /// flushed or rewound.
        /// </summary>
        internal static void CopyTo(this Stream input, Stream output)
        {
            var buffer = new byte[BUFF_SIZE];
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// A null template gives an empty string. A template that string.Format rejects with a
        /// FormatException is returned unformatted instead of throwing.
        /// </summary>
        public static string FormatInvariant(this string value, params object[] args)
        {
            try
            {
                return value == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, value, args);
            }
            catch (FormatException)
            {
                return value;
            }
        }

        /// <summary>
        /// True for null, for empty, and for text made only of whitespace, since Trim strips it.
        /// </summary>
        internal static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
        }

        /// <summary>
        /// Works on the enum's name, so every occurrence of text in that name is dropped.
        /// </summary>
        internal static string Remove(this Enum value, string text)
        {
            return value.ToString().Replace(text, "");

        }

        /// <summary>
        /// Lower-cases with the invariant culture, so the result does not depend on the machine's
        /// culture.
        /// </summary>
        internal static string ToLower(this Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }
    }
}
