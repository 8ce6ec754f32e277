/*
 * Contract for items that expose a key of the generic catalog key type.
 */
namespace DomainModel.Core
{
	public interface ICatalogItem<CatalogKeyT>
	{
		CatalogKeyT CatalogKey { get; }
	}
}
