/*
 * Partial class whose constructor stores a role and a contact point type, also assigning that type
 * to Primary.
 */
using System;

namespace DomainModel.Core.Common {
	public partial class ContactPointSpecification {
		public ContactPointSpecification(ContactPointRole role, ContactPointType type) {
			Role = role;
			m_type = type;
			Primary = type;
		}
		private ContactPointType m_type;
		public ContactPointType Type { get { return m_type; } set { m_type = value; } }
	}
}
