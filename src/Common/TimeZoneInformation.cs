using System;
using System.Runtime.InteropServices;

namespace DomainModel.Core.Common {
  /// <summary>
  /// The Win32 SYSTEMTIME layout that TZI holds.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SystemTime {
    public ushort Year;
    public ushort Month;
    public ushort DayOfWeek;
    public ushort Day;
    public ushort Hour;
    public ushort Minute;
    public ushort Second;
    public ushort Milliseconds;
  }

  /// <summary>
  /// A time zone known by the code the database uses for it.
  /// </summary>
  [Serializable]
  public class TimeZoneInformation {
    private readonly string m_code;
    private readonly TimeZoneInfo m_timeZone;

    public TimeZoneInformation(string code, TimeZoneInfo timeZone) {
      m_code = code;
      m_timeZone = timeZone;
    }

    public string Code { get { return m_code; } }

    /// <summary>
    /// Now, in this time zone.
    /// </summary>
    public DateTime CurrentDateTime { get { return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, m_timeZone); } }
  }

  /// <summary>
  /// A postal address, as an IAddressSource gives it.
  /// </summary>
  [Serializable]
  public class Address {
  }
}
