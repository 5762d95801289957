using System;
using System.Net;

namespace Talverio.Api
{
	/// <summary>
	/// A class that converts talverio request options to specific HTTP headers.
	/// </summary>
	public class HeadersConverter
	{
		public HeadersConverter ()
		{
		}

		/// <summary>
		/// Headers are always written, including type "all" and zero values, unlike the query
		/// serializer.
		/// </summary>
		public static void SerializeListFilter (HttpWebRequest request, ListFilter filter)
		{
			request.Headers ["x-talverio-amount"] = filter.Amount.ToString();
			request.Headers ["x-talverio-startindex"] = filter.Offset.ToString();
			request.Headers ["x-talverio-type"] = filter.Type.ToString().ToLowerInvariant();
		}
	}
}
