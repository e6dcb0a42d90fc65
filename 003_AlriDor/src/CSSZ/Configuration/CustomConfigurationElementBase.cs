/*
 * Supplies a required id attribute that is also the collection key. DisplayName reads it directly
 * and MemberName reads it through ElementKey, so both return the same value unless a subclass
 * overrides them.
 */
using System.Configuration;

namespace CSSZ.Configuration
{
  //common for channel and certificate section
  public class CustomConfigurationElementBase : ConfigurationElement
  {
    public CustomConfigurationElementBase()
        : base()
    { }

    [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
    public string ElementKey
    {
      get { return (string)this["id"]; }
      set { this["id"] = value; }
    }

    public virtual string DisplayName
    {
      get { return (string)this["id"]; }
    }

    public virtual string MemberName
    {
      get { return ElementKey; }
    }
  }
}
