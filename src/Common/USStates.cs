using System;
using System.Collections.Generic;
using System.Linq;

namespace DomainModel.Core.Common {
  /// <summary>
  /// The states of the United States and the District of Columbia, by postal code.
  /// </summary>
  public static class USStates {
    private static readonly Dictionary<string, string> s_names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
      { "AL", "Alabama" }, { "AK", "Alaska" }, { "AZ", "Arizona" }, { "AR", "Arkansas" }, { "CA", "California" },
      { "CO", "Colorado" }, { "CT", "Connecticut" }, { "DE", "Delaware" }, { "DC", "District of Columbia" },
      { "FL", "Florida" }, { "GA", "Georgia" }, { "HI", "Hawaii" }, { "ID", "Idaho" }, { "IL", "Illinois" },
      { "IN", "Indiana" }, { "IA", "Iowa" }, { "KS", "Kansas" }, { "KY", "Kentucky" }, { "LA", "Louisiana" },
      { "ME", "Maine" }, { "MD", "Maryland" }, { "MA", "Massachusetts" }, { "MI", "Michigan" }, { "MN", "Minnesota" },
      { "MS", "Mississippi" }, { "MO", "Missouri" }, { "MT", "Montana" }, { "NE", "Nebraska" }, { "NV", "Nevada" },
      { "NH", "New Hampshire" }, { "NJ", "New Jersey" }, { "NM", "New Mexico" }, { "NY", "New York" },
      { "NC", "North Carolina" }, { "ND", "North Dakota" }, { "OH", "Ohio" }, { "OK", "Oklahoma" }, { "OR", "Oregon" },
      { "PA", "Pennsylvania" }, { "RI", "Rhode Island" }, { "SC", "South Carolina" }, { "SD", "South Dakota" },
      { "TN", "Tennessee" }, { "TX", "Texas" }, { "UT", "Utah" }, { "VT", "Vermont" }, { "VA", "Virginia" },
      { "WA", "Washington" }, { "WV", "West Virginia" }, { "WI", "Wisconsin" }, { "WY", "Wyoming" }
    };

    /// <summary>
    /// The state's name, or null for an unknown code when throwError is false.
    /// </summary>
    public static string GetStateName(string postalCode, bool throwError) {
      string name;
      if (s_names.TryGetValue(postalCode.Trim(), out name))
        return name;
      if (throwError)
        throw new ArgumentOutOfRangeException("postalCode", postalCode, "Invalid State");
      return null;
    }

    /// <summary>
    /// The state's postal code, or null for an unknown name.
    /// </summary>
    public static string GetPostalCode(string stateName) {
      return s_names.Where(pair => string.Equals(pair.Value, stateName.Trim(), StringComparison.OrdinalIgnoreCase)).Select(pair => pair.Key).FirstOrDefault();
    }
  }
}
