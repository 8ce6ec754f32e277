using System;

namespace DomainModel.Core
{
	#region Generic Delegates

	/// <summary>
	/// Resolves the count of items available from the source, synchronously.
	/// </summary>
	/// <typeparam name="T">Enumerable item type managed by the delegate</typeparam>
	/// <param name="proxy">Reference to the initiating proxy</param>
	/// <returns>The count of items available with the current filter condition</returns>
	[Serializable]
	public delegate int? GetProxiedListItemCountHandler<T>(EditableListProxy<T> proxy);

	#endregion
}
