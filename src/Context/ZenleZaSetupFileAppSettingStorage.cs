/*
 * Loads application settings once, in the static constructor, from up to three XML setup files
 * whose paths come from the configuration's appSettings, into one shared table keyed by element
 * name. The files are read in a fixed order: primary, then override, then local override. A later
 * file's element replaces an earlier one with the same name. A path that is unset or names no
 * existing file is skipped. GetAppSetting only reads that table afterward.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Configuration;

using DomainModel.Core.Common.Utility;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// Represents a storage location for global application settings from
	/// ZenleZa setup files.
	/// </summary>
	public sealed class ZenleZaSetupFileAppSettingStorage
	{
		/// <summary>
		/// Table of all settings.
		/// </summary>
		private static Hashtable s_settings;

		/// <summary>
		/// Initializes static members of the <see cref="ZenleZaSetupFileAppSettingStorage"/> class.
		/// </summary>
		static ZenleZaSetupFileAppSettingStorage()
		{
			s_settings = new Hashtable();
			string primarySetup = ConfigurationManager.AppSettings["PrimarySetupFile"];
			string overrideSetup = ConfigurationManager.AppSettings["OverrideSetupFile"];
			string localOverrideSetup = ConfigurationManager.AppSettings["LocalOverrideSetupFile"];

			if (primarySetup != null)
			{
				// Forward slashes become backslashes so the "bin\" prefix check matches either
				// separator. For example, "bin/setup.xml" becomes "bin\setup.xml", and
				// Substring(4) leaves "setup.xml" appended to the path from GetExecutingPath.
				primarySetup = primarySetup.Replace("/", "\\");

				if (primarySetup.StartsWith("bin\\"))
				{
					primarySetup = FileAndPathFunctions.GetExecutingPath() + primarySetup.Substring(4);
				}
			}

			if (overrideSetup != null)
			{
				overrideSetup = overrideSetup.Replace("/", "\\");

				if (overrideSetup.StartsWith("bin\\"))
				{
					overrideSetup = FileAndPathFunctions.GetExecutingPath() + overrideSetup.Substring(4);
				}
			}

			if (localOverrideSetup != null)
			{
				localOverrideSetup = localOverrideSetup.Replace("/", "\\");

				if (localOverrideSetup.StartsWith("bin\\"))
				{
					localOverrideSetup = FileAndPathFunctions.GetExecutingPath() + localOverrideSetup.Substring(4);
				}
			}

			if (primarySetup != null && File.Exists(primarySetup))
			{
				XmlDocument primaryDoc = new XmlDocument();
				// With no resolver, Load does not fetch external DTDs or entities the file refers
				// to.
				primaryDoc.XmlResolver = null;
				primaryDoc.Load(primarySetup);

				// Application settings
				XmlNodeList nodes = primaryDoc.SelectNodes("//Setup/Application/child::*");

				// The child::* step selects only elements, so the cast holds. Because the WebSite
				// loop runs after this one, a WebSite element overwrites an Application element
				// with the same name.
				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}

				// Website settings
				nodes = primaryDoc.SelectNodes("//Setup/WebSite/child::*");

				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}
			}

			// This file is read after the primary one, so its values win for any name both files
			// define.
			if (overrideSetup != null && File.Exists(overrideSetup))
			{
				XmlDocument overrideDoc = new XmlDocument();
				overrideDoc.XmlResolver = null;
				overrideDoc.Load(overrideSetup);

				// Application settings
				XmlNodeList nodes = overrideDoc.SelectNodes("//Setup/Application/child::*");

				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}

				// Website settings
				nodes = overrideDoc.SelectNodes("//Setup/WebSite/child::*");

				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}
			}

			// This file is read last, so its values win over both earlier files.
			if (localOverrideSetup != null && File.Exists(localOverrideSetup))
			{
				XmlDocument overrideDoc = new XmlDocument();
				overrideDoc.XmlResolver = null;
				overrideDoc.Load(localOverrideSetup);

				// Application settings
				XmlNodeList nodes = overrideDoc.SelectNodes("//Setup/Application/child::*");

				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}

				// Website settings
				nodes = overrideDoc.SelectNodes("//Setup/WebSite/child::*");

				foreach (XmlElement el in nodes)
				{
					s_settings[el.Name] = el.InnerText;
				}
			}
		}

		/// <summary>
		/// Gets the app setting with the specified key.
		/// </summary>
		/// <param name="key">The settings key value.</param>
		/// <returns>The value of the setting, or null.</returns>
		public static string GetAppSetting(string key)
		{
			// Values are always InnerText strings, so the cast holds. An unknown key yields null
			// from the Hashtable.
			return (string)s_settings[key];
		}

	}
}
