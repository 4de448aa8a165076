/*
 * Declares a parameterless getter delegate and a one-argument setter delegate, both passing values
 * as object.
 */
using System.Xml.Serialization;

namespace Toolbox.Settings {
    public delegate object GetDelegate();
    public delegate void SetDelegate(object newValue);
}
