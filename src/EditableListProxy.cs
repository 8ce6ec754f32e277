/*
 * Wraps an EditableList that is loaded lazily. It is filled on first access to List from a
 * registered handler, or seeded through InitRange. The load runs under a lock, after which the
 * list's BeforeItemAdded and OnCollectionModified events are forwarded to the proxy's own events.
 * Invalidate and Refresh drop the list so the handler runs again. Until a load happens, Count can
 * come from a separate count handler, and sorting, the change lists and dirty checks do nothing,
 * without forcing a load. Subclasses choose the concrete list type through CreateEditableList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.EditableObjects;
using DomainModel.Core.Diagnostics;
using System.Runtime.CompilerServices;

namespace DomainModel.Core
{
	[Serializable()]
	public abstract class EditableListProxy<T> : EditableObject, IListProxy<T>
	{
		ResolveProxiedListHandler<T> m_handler;
		GetProxiedListItemCountHandler<T> m_getCountHandler;

		/// <summary>
		/// A count cached from the count handler. It is cleared by Invalidate, and it stays null if
		/// the handler returns null.
		/// </summary>
		int? m_count;
		/// <summary>
		/// Set while the load handler runs, so that EnsureLoaded called from inside the handler
		/// does not start a nested load.
		/// </summary>
		bool m_isLoadingList;

		EditableList<T> m_list;

		public event CollectionModifiedEventHandler BeforeItemAdded;
		public event CollectionModifiedEventHandler OnCollectionModified;

		public EditableList<T> List
		{
			get
			{
				lock (this)
				{
					// The check and the load happen under the lock, so concurrent first readers
					// run the handler only once. ListLoaded is raised after m_list is set.
					if (m_list == null)
					{
						m_list = OnLoadList();
						if (ListLoaded != null)
						{
							ListLoaded(this, EventArgs.Empty);
						}
					}
				}
				return m_list;
			}
		}

		public void RegisterHandler(ResolveProxiedListHandler<T> handler)
		{
			m_handler = handler;
		}

		public void RegisterGetCountHandler(GetProxiedListItemCountHandler<T> handler)
		{
			m_getCountHandler = handler;
		}

		public int Add(T item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// If nothing is loaded yet, the list is filled from c without calling the handler. Because
		/// the forwarding is attached afterwards, these items do not raise BeforeItemAdded, even on
		/// a read-only proxy. If a list is already loaded, c is added to it.
		/// </summary>
		public void InitRange(ICollection c)
		{
			lock (this)
			{
				if (m_list == null)
				{
					// As after a load, the forwarding is attached once the given items are in.
					EditableList<T> list = CreateEditableList();
					list.AddRange(c);
					list.BeforeItemAdded += new CollectionModifiedEventHandler(list_BeforeItemAdded);
					list.OnCollectionModified += new CollectionModifiedEventHandler(list_OnCollectionModified);
					m_list = list;
					return;
				}
			}
			List.AddRange(c);
		}

		/// <summary>
		/// Unlike InitRange, this forces a load first and then adds the items.
		/// </summary>
		public void AddRange(ICollection c)
		{
			List.AddRange(c);
		}

		public bool Remove(T item)
		{
			return List.Remove(item);
		}

		public void RemoveAt(int index)
		{
			List.RemoveAt(index);
		}

		public bool Contains(T item)
		{
			return List.Contains(item);
		}

		public int Count
		{
			get
			{
				// Before a load, a registered count handler is asked once and its answer is
				// cached. For example, if it returns 5, Count is 5 and no load takes place. If it
				// returns null, List.Count is used, which loads the list.
				if (!IsListLoaded && m_getCountHandler != null)
				{
					if (!m_count.HasValue)
					{
						m_count = m_getCountHandler(this);
					}

					if (m_count.HasValue)
					{
						return m_count.Value;
					}
				}

				return List.Count;
			}
			// Lets a subclass preset the count. The value is only read while the list is unloaded
			// and a count handler is registered.
			protected set
			{
				m_count = value;
			}
		}

		public void Sort()
		{
			// Sorting an unloaded list is a no-op and does not trigger a load.
			if (IsListLoaded)
			{
				List.Sort();
			}
		}

		public void Sort(IComparer<T> comparer)
		{
			if (IsListLoaded)
			{
				List.Sort(comparer);
			}
		}

		public void Sort(params string[] memberNames)
		{
			if (IsListLoaded)
			{
				List.Sort(memberNames);
			}
		}

		public void Sort(Comparison<T> comparison)
		{
			if (IsListLoaded)
			{
				List.Sort(comparison);
			}
		}

		#region IEnumberable Members

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return List.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return List.GetEnumerator();
		}

		#endregion

		#region IListProxy<T> Members

		IList<T> IListProxy<T>.List
		{
			// A snapshot copy, so later changes to the list are not reflected in it.
			get { return new List<T>(List).AsReadOnly(); }
		}

		IList<T> IListProxy<T>.GetSortedList()
		{
			// Sorts a copy with the default comparer of T, leaving the order of the proxied list
			// unchanged.
			List<T> targetList = new List<T>(List);
			targetList.Sort();

			return targetList.AsReadOnly();
		}

		IList<T> IListProxy<T>.GetSortedList(IComparer<T> comparer)
		{
			List<T> targetList = new List<T>(List);
			targetList.Sort(comparer);

			return targetList.AsReadOnly();
		}

		IList<T> IListProxy<T>.NewItems
		{
			get
			{
				List<T> items = new List<T>();

				// An unloaded list reports no new, deleted or modified items and is not loaded to
				// check.
				if (IsListLoaded)
				{
					foreach (T item in List.NewItems)
					{
						items.Add(item);
					}
				}

				return items.AsReadOnly();
			}
		}

		IList<T> IListProxy<T>.DeletedItems
		{
			get
			{
				List<T> items = new List<T>();

				if (IsListLoaded)
				{
					foreach (T item in List.DelItems)
					{
						items.Add(item);
					}
				}

				return items.AsReadOnly();
			}
		}

		IList<T> IListProxy<T>.ModifiedItems
		{
			get
			{
				List<T> items = new List<T>();

				if (IsListLoaded)
				{
					foreach (T item in List.ModifiedItems)
					{
						items.Add(item);
					}
				}

				return items.AsReadOnly();
			}
		}

		IList<T> IListProxy<T>.Refresh()
		{
			return Refresh();
		}

		#endregion

		public T this[int index]
		{
			get { return List[index]; }
		}

		public T this[Key id]
		{
			get { return List[id]; }
		}

		public bool IsListLoaded
		{
			get { return m_list != null; }
		}

		public override bool IsDirty
		{
			get
			{
				// An unloaded list is never dirty, and base.IsDirty is not consulted.
				if (!IsListLoaded)
				{
					return false;
				}

				return m_list.IsDirty;
			}
		}

		public override void AcceptChanges()
		{
			base.AcceptChanges();

			if (IsListLoaded)
			{
				m_list.AcceptChanges();
			}
		}

		public override void RejectChanges()
		{
			base.RejectChanges();

			if (IsListLoaded)
			{
				m_list.RejectChanges();
			}
		}

		public EditableList<T> Refresh()
		{
			// The handler runs again and the result is a new list instance. Subscribers of the old
			// instance are detached by Invalidate.
			Invalidate();
			return List;
		}

		public void EnsureLoaded()
		{
			// Skips the load while one is already running, which guards against re-entry from
			// inside the handler.
			if (!IsListLoaded && !m_isLoadingList)
			{
				Refresh();
			}
		}

		public void Invalidate()
		{
			lock (this)
			{
				if (m_list != null)
				{
					// Removing delegates built for the same target and method takes off the
					// handlers attached at load, so the dropped list no longer feeds this proxy's
					// events.
					m_list.BeforeItemAdded -= new CollectionModifiedEventHandler(list_BeforeItemAdded);
					m_list.OnCollectionModified -= new CollectionModifiedEventHandler(list_OnCollectionModified);
				}

				m_list = null;
				m_count = null;
			}
		}

		public event EventHandler ListLoaded;

		protected virtual EditableList<T> OnLoadList()
		{
			EditableList<T> rval = CreateEditableList();

			// Without a handler, or while IsInMapping is set, the result is an empty list.
			if (m_handler != null && !IsInMapping)
			{
				try
				{
					m_isLoadingList = true;

					// If the handler throws, the finally block still clears the flag. m_list stays
					// null, so the next access tries the load again.
					EditableList<T> result = m_handler(this);

					if (result != null)
					{
						// The items are copied in before the forwarding is attached, so
						// BeforeItemAdded subscribers never see loaded items.
						foreach (T item in result)
						{
							rval.Add(item, false);
						}
					}

					if (DomainModelTrace.TraceSwitch.TraceInfo)
					{
						DomainModelTrace.WriteLine("Dereferenced EditableListProxy<{0}> instance.  Result Count = {1:D}",
														typeof(T).Name, result == null ? 0 : result.Count);
					}
				}
				finally
				{
					m_isLoadingList = false;
				}
			}
			else
			{
				rval = CreateEditableList();
			}

			rval.BeforeItemAdded += new CollectionModifiedEventHandler(list_BeforeItemAdded);
			rval.OnCollectionModified += new CollectionModifiedEventHandler(list_OnCollectionModified);

			return rval;
		}

		/// <summary>
		/// The override point subclasses use to choose the concrete list type.
		/// </summary>
		protected virtual EditableList<T> CreateEditableList()
		{
			return new EditableList<T>();
		}

		#region Event Forwarding

		void list_OnCollectionModified(object sender, CollectionModifiedEventArgs args)
		{
			if (OnCollectionModified != null)
			{
				OnCollectionModified(sender, args);
			}
		}

		void list_BeforeItemAdded(object sender, CollectionModifiedEventArgs args)
		{
			if (BeforeItemAdded != null)
			{
				BeforeItemAdded(sender, args);
			}
		}

		#endregion
	}

	[Serializable()]
	public abstract class PositionSensitiveEditableListProxy<T> : EditableListProxy<T>
						where T : class
	{
		protected override EditableList<T> CreateEditableList()
		{
			return new PositionSensitiveEditableList<T>();
		}
	}

	[Serializable()]
	public abstract class AssociatedPositionSensitiveListProxy<T> : EditableListProxy<T> where T : class
	{
		protected override EditableList<T> CreateEditableList()
		{
			return new PositionSensitiveEditableList<T>(false);
		}
	}

	[Serializable()]
	public abstract class ReadOnlyEditableListProxy<T> : EditableListProxy<T> where T : class
	{
		/// <summary>
		/// Any add made after the load throws unless the base reports IsInMapping. Items from the
		/// handler or from InitRange are added before forwarding and are not blocked.
		/// </summary>
		public ReadOnlyEditableListProxy()
		{
			BeforeItemAdded += delegate(object sender, CollectionModifiedEventArgs args)
										{
											if (!IsInMapping)
											{
												throw new InvalidOperationException("Collection is Read-Only");
											}
										};
		}
	}

	[Serializable()]
	public abstract class AssociatedListProxy<T> : EditableListProxy<T> where T : class
	{
		protected override EditableList<T> CreateEditableList()
		{
			return new EditableList<T>(false);
		}
	}
}
