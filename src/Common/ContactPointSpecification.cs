using System;

namespace DomainModel.Core.Common {
	public class ContactPointSpecification {
		public ContactPointSpecification(ContactPointRole role, ContactPointType type) {
			// Role and Type stay mutable after construction.
			m_role = role;
			m_type = type;
		}
		private ContactPointType m_type;
		public ContactPointType Type { get { return m_type; } set { m_type = value; } }
		private ContactPointRole m_role;
		public ContactPointRole Role { get { return m_role; } set { m_role = value; } }
	}
}
