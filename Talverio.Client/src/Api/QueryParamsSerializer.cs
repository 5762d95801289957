using System;
using System.Collections.Specialized;

namespace Talverio.Api
{
	/// <summary>
	/// A class that converts talverio request options to specific HTTP query parameters.
	/// </summary>
	public class QueryParamsSerializer
	{
		public QueryParamsSerializer ()
		{
		}

		/// <summary>
		/// Serializes the list filter into query string.
		/// For example, it returns a collection with "amount", "offset" and "type" keys.
		/// Note that values that are not necessary are not added to query collection (e.g. type == all).
		/// </summary>
		/// <returns>The query parameters.</returns>
		/// <param name="filter">Filter.</param>
		public static NameValueCollection SerializeListFilter (ListFilter filter)
		{
			// Only non-default values are added. For example, Amount 20, Offset 0 and Type Image
			// give amount=20&type=image, and an all-default filter with Amount 0 gives an empty
			// collection.
			var collection = new NameValueCollection (capacity: 3);

			if (filter.Amount > 0)
				collection.Add ("amount", filter.Amount.ToString ());

			if (filter.Offset > 0)
				collection.Add ("offset", filter.Offset.ToString ());

			if (filter.Type != ListFilter.FilterType.All)
				collection.Add ("type", filter.Type.ToString ().ToLowerInvariant ());

			return collection;
		}
	}
}
