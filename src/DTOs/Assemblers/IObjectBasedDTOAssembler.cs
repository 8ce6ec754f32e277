using System.Collections.Generic;
using DomainModel.Core;

namespace DomainModel.Core.DTOs.Assemblers {
  /// <summary>
  /// Tells an assembler whether it is building the transfer object from a dictionary or from an
  /// entity.
  /// </summary>
  public enum CreateDTOContext { FromDictionary, FromEntity };
  public interface IObjectBasedDTOAssembler<T, E>
    where T : DTOBase
    where E : class {
    /// <summary>
    /// The context selects how the transfer object is built from obj.
    /// </summary>
    T CreateDataTransferObject(E obj, CreateDTOContext context);
    /// <summary>
    /// This method is used when CreateDTOContext.FromEntity is required.
    /// </summary>
    T CreateDataTransferObject(E obj);
    /// <summary>
    /// Builds one transfer object per element, all with the same context.
    /// </summary>
    DTOList<T> CreateDataTransferObjects(IEnumerable<E> objs, CreateDTOContext context);
    /// <summary>
    /// This method is used when CreateDTOContext.FromEntity is required.
    /// </summary>
    DTOList<T> CreateDataTransferObjects(IEnumerable<E> objs);
  }
}
