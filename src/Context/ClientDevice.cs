/*
 * Serializable record of a client's IP address, device type and compression choice, set only in
 * the constructor and exposed through read-only properties.
 */
using System;

namespace DomainModel.Core.Context
{
	[Serializable]
	public sealed class ClientDevice
	{
		private string m_IPAddress;
		private DeviceType m_deviceType;
		private bool m_useCompression;

		public ClientDevice(string clientIPAddress, DeviceType deviceType, bool useCompression)
		{
			
			m_IPAddress = clientIPAddress;
			m_deviceType = deviceType;
			m_useCompression = useCompression;
			
		}

		public String IPAddress
		{
			get { return m_IPAddress; }
		}

		public DeviceType DeviceType
		{
			get { return m_deviceType; }
		}

		public bool UseCompression
		{
			get { return m_useCompression; }
		}
	}
}
