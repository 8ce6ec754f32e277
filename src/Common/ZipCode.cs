/*
 * Splits a ZIP code into a Zip part and an optional PlusFour part, parsed from a string directly
 * or through the implicit conversion, and rebuilt by ToString as "Zip-PlusFour". Instances come
 * from BLToolkit's TypeAccessor, which implements the abstract properties.
 */
using System;
using BLToolkit.Reflection;

using BLToolkit.Validation;

namespace DomainModel.Core.Common
{
	[Serializable]
	public abstract class ZipCode 
	{
		[MaxLength(5)]
		public abstract string Zip
		{
			get;
			set;
		}

		[MaxLength(5)]
		public abstract string PlusFour
		{
			get;
			set;
		}

		public ZipCode() : base() { }

		public override string ToString()
		{
			if (this.Zip != null && !String.IsNullOrEmpty(this.PlusFour))
			{
				return this.Zip + "-" + this.PlusFour;
			}
			return this.Zip;
		}
		public static implicit operator ZipCode(String zipCode)
		{
			return ParseZipCode(zipCode);
		}

		/// <summary>
		/// Take a zip code string and make parts and return
		/// </summary>
		/// <param name="zipCode">The string to be parsed into Zip and PlusFour</param>
		/// <returns></returns>
		public static ZipCode ParseZipCode(string zipCode)
		{
			ZipCode result;

			// Longer input has dashes and plus signs removed first, so "12345-6789" becomes
			// "123456789", which gives Zip "12345" and PlusFour "6789".
			if (zipCode.Length > 5)
			{
				zipCode = zipCode.Replace("-", String.Empty);
				zipCode = zipCode.Replace("+", String.Empty);
				result = TypeAccessor<ZipCode>.CreateInstanceEx();
				result.Zip = zipCode.Substring(0, 5);
				result.PlusFour = zipCode.Substring(5);
			}
			else
			{
				result = TypeAccessor<ZipCode>.CreateInstanceEx();
				result.Zip = zipCode;
			}

			return result;
		}
	}
}
