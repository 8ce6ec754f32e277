using System;
using BLToolkit.EditableObjects;

namespace DomainModel.Core
{
	/// <summary>
	/// An object that belongs to the DomainModel it was made for.
	/// </summary>
	[Serializable]
	public abstract class DomainModelBoundObject
	{
		[NonSerialized]
		private DomainModel m_model;

		protected DomainModelBoundObject(DomainModel model)
		{
			m_model = model;
		}

		public DomainModel ParentDomainModel
		{
			get { return m_model; }
		}
	}

	/// <summary>
	/// An editable object that belongs to the DomainModel it was made for.
	/// </summary>
	[Serializable]
	public abstract class DomainModelBoundEditableObject : EditableObject
	{
		[NonSerialized]
		private DomainModel m_model;

		protected DomainModelBoundEditableObject(DomainModel model)
		{
			m_model = model;
		}

		public DomainModel ParentDomainModel
		{
			get { return m_model; }
		}
	}
}
