/*
 * Holds the settings for one database connection, checks that they are complete, and converts them
 * to and from a connection string. Parse splits a string into key/value pairs and passes them to
 * the constructor, and CreateConnectionString writes them back out, so the keys both handle
 * round-trip. Equality compares server, database, user, password and trusted mode but not
 * enlisting, and the == operator and hash code use the same fields.
 */
using System;

namespace DomainModel.Core.Context
{
	public class Database
	{
		private string m_serverName;
		private string m_dBName;
		private string m_userID;
		private string m_password;
		private bool m_enlist;
		private bool m_useTrusted;

		public Database(string server, string dbName, string userID, string password) : this(server, dbName, userID, password, true, false)
		{
		}
		
		public Database(string server, string dbName, string userID, string password, bool enlist) : this(server, dbName, userID, password, enlist, false)
		{
		}

		public Database(string server, string dbName, string userID, string password, bool enlist, bool useTrusted)
		{
			m_serverName = server;
			m_dBName = dbName;
			m_userID = userID;
			m_password = password;
			m_enlist = enlist;
			m_useTrusted = useTrusted;
		}

		public string ServerName
		{
			get { return m_serverName; }
		}

		public string DBName
		{
			get { return m_dBName; }
		}

		public string UserID
		{
			get { return m_userID; }
		}

		public string Password
		{
			get { return m_password; }
		}

		public bool ShouldEnlist
		{
			get { return m_enlist; }
		}

		public bool UseTrusted
		{
			get { return m_useTrusted; }
		}

		/// <summary>
		/// Server and database names are always required, but user ID and password are checked only
		/// when trusted mode is off, so a trusted database with null credentials is still valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if ((ServerName == null) || (ServerName == ""))
				{ return false; }
				if ((DBName == null) || (DBName == ""))
				{ return false; }
				if (!m_useTrusted)
				{
					if ((UserID == null) || (UserID == ""))
					{ return false; }
					if ((Password == null) || (Password == ""))
					{ return false; }
				}

				return true;
			}
		}
			
		/// <summary>
		/// This is the shared instance with empty names that Parse returns for null or empty input;
		/// its IsValid is false because its server name is empty.
		/// </summary>
		public static Database UnknownDatabase
		{
			get { return m_nullObject; }
		}

		/// <summary>
		/// Trusted mode leaves out user and password. enlist=false is added only when enlisting is
		/// off, and Parse also reads a missing enlist key as enlisting.
		/// </summary>
		public string CreateConnectionString()
		{
			if (m_useTrusted)
			{
				if (!m_enlist)
				{ return string.Format("Server={0}; database={1}; Trusted_Connection=Yes;enlist=false", ServerName, DBName); }
				else
				{ return string.Format("Server={0}; database={1}; Trusted_Connection=Yes", ServerName, DBName); }
			}
			else
			{
				if (!m_enlist)
				{ return string.Format("Server={0}; database={1}; User ID={2};Pwd={3};Persist Security Info=True;enlist=false", ServerName, DBName, UserID, Password); }
				else
				{ return string.Format("Server={0}; database={1}; User ID={2};Pwd={3};Persist Security Info=True;", ServerName, DBName, UserID, Password); }
			}
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(obj, null))
			{ return false; }
			if (!(obj is Database))
			{ return false; }

			return this.Equals((Database) obj);
		}

		public bool Equals(Database database)
		{
			if (object.ReferenceEquals(database, null))
			{ return false; }

			return (DBName == database.DBName) && (ServerName == database.ServerName) && (UserID == database.UserID) &&
				(Password == database.Password) && (UseTrusted == database.UseTrusted);
		}

		public override int GetHashCode()
		{
			// Built from the compared fields only, so databases that differ only in enlisting hash alike.
			return string.Format("{0};{1};{2};{3};{4}", ServerName, DBName, UserID, Password, UseTrusted).GetHashCode();
		}

		/// <summary>
		/// Keys are trimmed and matched without regard to case, but values are kept as written, so
		/// "Server= srv" yields " srv". Unknown keys and empty segments, such as the one after a
		/// trailing semicolon, are ignored, and a later repeat of a key overwrites the earlier one.
		/// </summary>
		public static Database Parse(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{ return UnknownDatabase; }

			string serverName = null;
			string dbName = null;
			string uid = null;
			string pwd = null;
			// With no enlist key the database enlists, as the constructor default does.
			bool enlist = true;
			bool trust = false;

			string[] values = connectionString.Split(';');
			foreach (string val in values)
			{
				// Limiting the split to two parts keeps any '=' inside a value, so "Pwd=a=b" gives
				// the password "a=b".
				string[] nameValue = val.Split(new char[] { '=' }, 2);
				switch (nameValue[0].Trim().ToUpper())
				{
					case "SERVER":
						serverName = nameValue[1];
						break;
					case "DATABASE":
						dbName = nameValue[1];
						break;
					case "USER ID":
					case "UID":
						uid = nameValue[1];
						break;
					case "PWD":
						pwd = nameValue[1];
						break;
					case "ENLIST":
						// bool.Parse accepts only "true" or "false" in any case, with surrounding
						// white space ignored; any other value throws FormatException.
						enlist = bool.Parse(nameValue[1]);
						break;
					case "TRUSTED_CONNECTION":
						trust = (String.Compare(nameValue[1], "Yes", ignoreCase: true) == 0);
						break;
					default:
						break;
				}
			}
				return new Database(serverName, dbName, uid, pwd, enlist, trust);
		}

		/// <summary>
		/// Two null references are equal and a single null is unequal, so Equals is reached only
		/// with a non-null left side.
		/// </summary>
		public static bool operator ==(Database lhs, Database rhs)
		{
			if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
			{ return true; }
			if (object.ReferenceEquals(lhs, null) && !object.ReferenceEquals(rhs, null))
			{ return false; }
			if (!object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
			{ return false; }
			return lhs.Equals(rhs);
		}

		public static bool operator !=(Database lhs, Database rhs)
		{
			return !(lhs == rhs);
		}

		private static Database m_nullObject = new Database("", "", "", "");
	}
}
