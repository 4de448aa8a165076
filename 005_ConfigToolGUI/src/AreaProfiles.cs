/*
 * Holds a list of area profiles that starts out empty.
 */
using ConfigToolGUI.ProfilesDescriptions;
using System.Collections.Generic;

namespace ConfigToolGUI
{
    public class AreaProfiles
    {
        public List<SingleAreaProfile> allProfiles = new List<SingleAreaProfile>();
    }
}
