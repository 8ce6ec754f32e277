// Stand-in for BLToolkit.Validation (BLToolkit is not served): what DomainModel.Core calls.
using System;

namespace BLToolkit.Validation
{
    public interface IValidatable { void Validate(); }

    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        private readonly int m_maxLength;

        public MaxLengthAttribute(int maxLength) { m_maxLength = maxLength; }

        internal void Validate(string memberName, object value)
        {
            if (value != null && value.ToString().Length > m_maxLength)
                throw new ValidationException(string.Format("'{0}' must be at most {1} characters long.", memberName, m_maxLength));
        }
    }
}
