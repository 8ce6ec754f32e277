/*
 * Abstract serializable warning holding a message and source that are set only at construction,
 * with value equality over both and a string form that uses the message alone.
 */
using System;

namespace DomainModel.Core
{
   [Serializable]
   public abstract class Warning
   {
      private string m_message;
      private string m_source;

      protected Warning(string message)
         : this(message, null) { }

      protected Warning(string message, string source)
      {
         m_message = message;
         m_source = source;
      }

      public string Message { get { return m_message; } }
      public string Source { get { return m_source; } }

      public override string ToString() { return Message; }

      /// <summary>
      /// Instances of any two Warning subclasses are equal when message and source match, even if
      /// the subclasses differ.
      /// </summary>
      public override bool Equals(object obj)
      {
         var warning = obj as Warning;
         if (ReferenceEquals(warning, null))
            return false;

         return m_message == warning.m_message && m_source == warning.m_source;
      }

      public override int GetHashCode()
      {
         // The hash covers the same two fields as Equals; a null source formats as empty, so "Disk
         // low" hashes the text "-Disk low".
         return string.Format("{0}-{1}", m_source, m_message).GetHashCode();
      }

      public static explicit operator string(Warning warning)
      {
         return warning.ToString();
      }

      public static bool operator ==(Warning lhs, Warning rhs)
      {
         // Two nulls are equal and a null left side against a non-null is unequal; otherwise
         // Equals decides, which returns false for a null right side.
         if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            return true;
         if (ReferenceEquals(lhs, null) && !ReferenceEquals(rhs, null))
            return false;
         return lhs.Equals(rhs);
      }

      public static bool operator !=(Warning lhs, Warning rhs)
      {
         return !(lhs == rhs);
      }
   }
}
