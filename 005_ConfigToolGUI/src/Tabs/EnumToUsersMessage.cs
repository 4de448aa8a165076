namespace ConfigToolGUI.Tabs
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter support two way of presenting preview of configuration file. 
    /// It present as generated, loaded, saved. In this way user is able to see 
    /// what the origine of content is.
    /// </summary>
  class EnumToUsersMessage : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Bindings pass DependencyProperty.UnsetValue or null before the view model is ready, so
      // anything that is not an EditingType falls back to NotStarted.
      var editingSource = (values[0] is EditingType) ? (EditingType)values[0] : EditingType.NotStarted;
      // SelectedFile may be null or of another type; then the loaded-file message ends with an
      // empty name.
      var profileFile = values[1] as string;

      switch (editingSource)
      {
        case EditingType.Saved:
          return "Content saved to file";
        case EditingType.GeneraterdOnProfiles:
          return "Configuration generetad from stored profiles";
        case EditingType.LoadedFromFiles:
          return "Content loaded from profile file: " + profileFile;
        case EditingType.EditedManualy:
          return "Configuration overwritten manualy";
        default:
          return "Generating FTP configration file not started";
      }
    }

    /// <summary>
    /// Only used in a one-way MultiBinding on a label, so converting back is never needed.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
