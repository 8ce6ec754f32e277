// Stand-in for BLToolkit.EditableObjects (BLToolkit is not served): keys, change-tracked objects,
// values and lists, with only the members DomainModel.Core calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BLToolkit.Validation;

namespace BLToolkit.EditableObjects
{
    [Serializable]
    public class Key
    {
        public static readonly Key InvalidKey = new Key(null);

        public Key(object value) { Value = value; }

        public Key(Guid value) : this((object)value) { }

        public object Value { get; private set; }

        public static bool IsInvalidOrNull(Key key) { return ReferenceEquals(key, null) || key.Value == null; }

        public static implicit operator Key(Guid value) { return new Key(value); }

        public override bool Equals(object obj)
        {
            Key other = obj as Key;
            return !ReferenceEquals(other, null) && Equals(Value, other.Value);
        }

        public override int GetHashCode() { return Value == null ? 0 : Value.GetHashCode(); }

        public override string ToString() { return Value == null ? string.Empty : Value.ToString(); }

        public static bool operator ==(Key lhs, Key rhs) { return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs); }

        public static bool operator !=(Key lhs, Key rhs) { return !(lhs == rhs); }
    }

    public interface ISupportsKey { Key ID { get; } }

    public interface ISupportsID { Guid ID { get; } }

    /// <summary>
    /// Holds the values of a subclass's abstract properties (filled through the proxies that
    /// TypeAccessor builds) with their accepted originals.
    /// </summary>
    [Serializable]
    public abstract class EditableObject : IValidatable
    {
        private Dictionary<string, object> m_current = new Dictionary<string, object>();
        private Dictionary<string, object> m_original = new Dictionary<string, object>();
        private bool m_isInMapping;

        public virtual bool IsDirty
        {
            get { return m_current.Any(pair => !Equals(pair.Value, m_original.TryGetValue(pair.Key, out object o) ? o : null)); }
        }

        public bool IsInMapping { get { return m_isInMapping; } }

        public virtual void AcceptChanges() { m_original = new Dictionary<string, object>(m_current); }

        public virtual void RejectChanges() { m_current = new Dictionary<string, object>(m_original); }

        /// <summary>
        /// Only [MaxLength] is checked here, while BLToolkit's EditableObject hands the object to
        /// its Validator, which checks every validation attribute on its members.
        /// </summary>
        public virtual void Validate()
        {
            foreach (var property in Reflection.TypeAccessor.GetUnderlyingType(GetType()).GetProperties())
                foreach (MaxLengthAttribute attribute in Attribute.GetCustomAttributes(property, typeof(MaxLengthAttribute), true))
                    attribute.Validate(property.Name, property.GetValue(this, null));
        }

        internal void BeginMapping() { m_isInMapping = true; }

        public virtual void EndMapping(Reflection.InitContext initContext)
        {
            m_isInMapping = false;
            AcceptChanges();
        }

        internal object GetMemberValue(string name, Type type)
        {
            return m_current.TryGetValue(name, out object value) ? value : Reflection.TypeAccessor.GetDefaultValue(type);
        }

        internal void SetMemberValue(string name, Type type, object value)
        {
            if (!m_original.ContainsKey(name))
                m_original[name] = GetMemberValue(name, type);
            m_current[name] = value;
        }
    }

    [Serializable]
    public struct EditableValue<T>
    {
        private T m_current;
        private T m_original;

        public EditableValue(T value) { m_current = m_original = value; }

        public T Value { get { return m_current; } set { m_current = value; } }

        public bool IsDirty { get { return !EqualityComparer<T>.Default.Equals(m_current, m_original); } }

        public void AcceptChanges() { m_original = m_current; }

        public void RejectChanges() { m_current = m_original; }

        public bool GetOriginalMemberValue(string name, object accessor, ref object value)
        {
            value = m_original;
            return true;
        }
    }

    public class CollectionModifiedEventArgs : EventArgs { }

    public delegate void CollectionModifiedEventHandler(object sender, CollectionModifiedEventArgs args);

    [Serializable]
    public class EditableList<T> : Collection<T>
    {
        private readonly bool m_trackChanges;
        private List<T> m_original = new List<T>();
        private readonly List<T> m_new = new List<T>();
        private readonly List<T> m_deleted = new List<T>();

        public event CollectionModifiedEventHandler BeforeItemAdded;
        public event CollectionModifiedEventHandler OnCollectionModified;

        public EditableList() : this(true) { }

        public EditableList(bool trackChanges) { m_trackChanges = trackChanges; }

        public new int Add(T item) { return Add(item, true); }

        public int Add(T item, bool isNew)
        {
            if (BeforeItemAdded != null)
                BeforeItemAdded(this, new CollectionModifiedEventArgs());
            base.InsertItem(Count, item);
            if (!isNew)
                m_original.Add(item);
            else if (m_trackChanges)
                m_new.Add(item);
            Modified();
            return Count - 1;
        }

        public void AddRange(ICollection items)
        {
            foreach (T item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            Add(item);
            if (index != Count - 1)
                MoveTo(Count - 1, index);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            if (!m_new.Remove(item) && m_trackChanges)
                m_deleted.Add(item);
            Modified();
        }

        private void MoveTo(int from, int to)
        {
            T item = Items[from];
            Items.RemoveAt(from);
            Items.Insert(to, item);
        }

        private void Modified()
        {
            if (OnCollectionModified != null)
                OnCollectionModified(this, new CollectionModifiedEventArgs());
        }

        public T this[Key id]
        {
            get { return this.FirstOrDefault(item => item is ISupportsKey && ((ISupportsKey)item).ID == id); }
        }

        public IList<T> NewItems { get { return m_new.AsReadOnly(); } }

        public IList<T> DelItems { get { return m_deleted.AsReadOnly(); } }

        public IList<T> ModifiedItems
        {
            get { return this.Where(item => (item as EditableObject)?.IsDirty == true).ToList(); }
        }

        public virtual bool IsDirty
        {
            get { return m_new.Count > 0 || m_deleted.Count > 0 || ModifiedItems.Count > 0; }
        }

        public virtual void AcceptChanges()
        {
            m_original = new List<T>(this);
            m_new.Clear();
            m_deleted.Clear();
            foreach (EditableObject item in this.OfType<EditableObject>())
                item.AcceptChanges();
        }

        public virtual void RejectChanges()
        {
            Items.Clear();
            foreach (T item in m_original)
                Items.Add(item);
            m_new.Clear();
            m_deleted.Clear();
            foreach (EditableObject item in this.OfType<EditableObject>())
                item.RejectChanges();
        }

        protected IList<T> OriginalItems { get { return m_original; } }

        public void Sort() { ((List<T>)Items).Sort(); }

        public void Sort(IComparer<T> comparer) { ((List<T>)Items).Sort(comparer); }

        public void Sort(Comparison<T> comparison) { ((List<T>)Items).Sort(comparison); }

        public void Sort(params string[] memberNames)
        {
            Sort((x, y) =>
            {
                foreach (string name in memberNames)
                {
                    var property = typeof(T).GetProperty(name);
                    int result = Comparer.Default.Compare(property.GetValue(x, null), property.GetValue(y, null));
                    if (result != 0)
                        return result;
                }
                return 0;
            });
        }
    }

    /// <summary>An editable list whose order of items is part of its state.</summary>
    [Serializable]
    public class PositionSensitiveEditableList<T> : EditableList<T>
    {
        public PositionSensitiveEditableList() { }

        public PositionSensitiveEditableList(bool trackChanges) : base(trackChanges) { }

        public override bool IsDirty
        {
            get { return base.IsDirty || !this.Where(OriginalItems.Contains).SequenceEqual(OriginalItems.Where(Contains)); }
        }
    }
}
