/*
 * Declares a factory contract that hands back a DTOBase instance without arguments.
 */
using DomainModel.Core.DTOs;

namespace DomainModel.Core
{
    public interface IDTOFactory
    {
        DTOBase CreateDTO();
    }
}
