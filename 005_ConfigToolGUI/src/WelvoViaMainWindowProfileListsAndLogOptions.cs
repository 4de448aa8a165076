/*
 * Declares the profile collections shared by every window instance, plus combinable logging option
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ConfigToolGUI.ProfilesDescriptions;

namespace ConfigToolGUI
{
    public partial class WelvoViaMainWindow : Window
    {
        /// <summary>
        /// Static, so all instances of the window share these collections.
        /// </summary>
        private static AreaProfiles _allAreas = new AreaProfiles();
        private static List<SingleCanDescription> _allCanDescriptions = new List<SingleCanDescription>();
        private static List<SingleXpertProfile> _allXpertSettings = new List<SingleXpertProfile>();
        private static List<SingleXpertProfile> _allRS232XpertSettings = new List<SingleXpertProfile>();

        #region Logger

        /// <summary>
        /// Powers of two combine by bitwise OR: UseTime | UseExclamation gives 5, and None (0)
        /// means no option.
        /// </summary>
        [Flags]
        private enum LoggingOptionsFlags
        {
            None = 0,
            UseTime = 1,
            PutEnterOnTheEnd = 2,
            UseExclamation = 4
        }

        #endregion
    }
}
