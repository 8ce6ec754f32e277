namespace DomainModel.Core.Context
{
	/// <summary>
	/// Defines the key names and types for application settings
	/// </summary>
	public abstract class AppSettingType
	{
		#region Data Members

		/// <summary>
		/// the name of the application setting
		/// </summary>
		private string m_key;

		/// <summary>
		/// the datatype of the value
		/// </summary>
		private AppSettingStorage m_storage;

		/// <summary>
		/// cacheable
		/// </summary>
		private bool m_cacheable;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">the name of the application setting</param>
		/// <param name="storage">the source of the value</param>
		/// <param name="cacheable">a value specifying if the setting may be cached</param>
		protected AppSettingType(string key, AppSettingStorage storage, bool cacheable)
		{
			m_key = key;
			m_storage = storage;
			m_cacheable = cacheable;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">the name of the application setting</param>
		/// <param name="storage">the source of the value</param>
		protected AppSettingType(string key, AppSettingStorage storage) : this(key, storage, true) { }

		#endregion

		#region Public

		/// <summary>
		/// The name of the application setting
		/// </summary>
		public string Key
		{
			get { return m_key; }
		}

		/// <summary>
		/// where this value is to be stored
		/// </summary>
		public AppSettingStorage Storage
		{
			get { return m_storage; }
		}

		public bool Cacheable
		{
			get { return m_cacheable; }
		}

		#endregion
	}
}
