/*
 * Reports that no entity of a given type exists for a key. The base gets empty text, and the
 * message is rebuilt from the stored type and key on each read.
 */
using System;
using BLToolkit.EditableObjects;

namespace DomainModel.Core.Exceptions
{
    [Serializable]
    public class EntityDoesNotExistException : BusinessLogicException
    {
        public readonly Key ID;
        public readonly Type EntityType;
        public EntityDoesNotExistException(Key key, Type entityType) : base("")
        {
            this.ID = key;
            this.EntityType = entityType;
        }

        public override string Message
        {
            get
            {
                // For example, an entity type named Order with key 7 gives "Order ID '7' does not
                // exist.".
                return string.Format( "{0} ID '{1}' does not exist.", EntityType.Name, ID );
            }
        }
    }
}
