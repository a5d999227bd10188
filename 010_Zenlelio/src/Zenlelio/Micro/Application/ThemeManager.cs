/*
 * Keeps the current appearance of the application's theme and tells views when it changes, so
 * that they take their brushes again.
 */
using System;

namespace Zenlelio.Micro.Application
{
    public static class ThemeManager
    {
        private static ThemeAppearance currentAppearance = ThemeAppearance.Dark;

        /// <summary>
        /// Raised after the current appearance has changed.
        /// </summary>
        public static event EventHandler ThemeAppearanceChanged;

        /// <summary>
        /// Gets or sets the current appearance.
        /// </summary>
        public static ThemeAppearance CurrentAppearance
        {
            get
            {
                return currentAppearance;
            }

            set
            {
                if (currentAppearance != value)
                {
                    currentAppearance = value;
                    ThemeAppearanceChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }
    }
}
