/*
 * Builds the ordered list of contact-point specifications used for delivery, and lets one
 * specification pair an optional role with an optional primary type.
 */
using System;

namespace DomainModel.Core.Common {
  [Serializable]
  public partial class ContactPointSpecification {
    /// <summary>
    /// Each call returns a new array in this order: mobile phone, primary phone, work phone, then
    /// email with no role.
    /// </summary>
    public static ContactPointSpecification[] GetPreferredDeliveryAddressList() {
      return new ContactPointSpecification[] { 
        new ContactPointSpecification(ContactPointRole.Mobile,ContactPointType.Phone),new ContactPointSpecification(ContactPointRole.Primary,ContactPointType.Phone), new ContactPointSpecification(ContactPointRole.Work,ContactPointType.Phone), new ContactPointSpecification(primary: ContactPointType.Email)
      };
    }
    public ContactPointSpecification() { }
    public ContactPointSpecification(ContactPointRole? rol = null, ContactPointType? primary = null) {
      Role = rol; Primary = primary;
      // Type is set only when a primary is given, so a null primary leaves Type as it was.
      if (primary.HasValue) Type = primary.Value;
    }
    public ContactPointRole? Role { get; set; }
    public ContactPointType? Primary { get; set; }
  }
}
