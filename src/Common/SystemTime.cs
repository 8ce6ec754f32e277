/*
 * Declares shared contact-point enums, a packed native time-zone layout with its status codes, and
 * small interfaces for objects that are contactable, carry an address or track their change state.
 */
using System.Runtime.InteropServices;

namespace DomainModel.Core.Common {
  public enum ContactPointRole {
    Primary, Work, Mobile, Other, Fax, SecondaryFax
  }
  public enum ContactPointType {
    Email, Phone
  }
  /// <summary>
  /// Sequential layout with 2-byte packing fixes the field order and alignment for interop
  /// marshaling.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 2)]
  struct TZI {
    public int Bias;
    public int StandardBias;
    public int DaylightBias;
    public SystemTime StandardDate;
    public SystemTime DaylightDate;
  }
  enum TimeZoneID { Unknown = 0, Standard = 1, Daylight = 2, Invalid = -1 }
  /// <summary>
  /// Combines description, key and address access with looking up one contact point by
  /// specification.
  /// </summary>
  public interface IContactable: IDescriptionSource, BLToolkit.EditableObjects.ISupportsKey, IAddressSource {
    string GetContactPoint(ContactPointSpecification spec);
  }
  public interface IAddressSource {
    Address Address { get; }
  }
  public interface ITypedCollection {
    bool IsDeleted { get; set; }
    bool IsDirty { get; set; }
    bool IsNew { get; set; }
  }
  public enum FindRange {
    Equal, GreaterThan, LessThan
  }
}
