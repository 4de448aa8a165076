/*
 * Holds the access point name, user and password of a profile and compares them by value.
 */
namespace ConfigToolGUI.ProfilesDescriptions
{
  public class APNDescription : TemplateProfileDescription
  {
    public string APN { get; set; }
    public string APNUser { get; set; }
    public string APNPassword { get; set; }
    public string FileName { get; set; }

    /// <summary>
    /// The copy leaves FileName and the inherited profileName unset.
    /// </summary>
    public APNDescription GetCopy()
    {
        var tmp = new APNDescription()
        {
            APN = APN,
            APNUser = APNUser,
            APNPassword = APNPassword
        };

        return tmp;
    }

    public override bool Equals(object obj)
    {
      var p = obj as APNDescription;
      if (p == null)
        return false;
      
      return Equals(p);
    }

    public bool Equals(APNDescription p)
    {

        // A null profileName on the argument matches any name, so a.Equals(b) can be true while
        // b.Equals(a) is false.
        return APN == p.APN &&
                APNPassword == p.APNPassword &&
                APNUser == p.APNUser &&
                (p.profileName == null || p.profileName == profileName);
    }
  }
}
