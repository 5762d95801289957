/*
 * Operation whose result is a list of Drop objects parsed from a JSON array; a null or empty body
 * gives an empty list without deserializing.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Talverio.Api
{
	public class ListDropsOperation : AbstractServerOperation<List<Drop>>
	{
		public ListDropsOperation (String id) : base (id)
		{
		}

		protected override List<Drop> ParseResponse (WebHeaderCollection headers, byte[] data)
		{
			return data != null && data.Length > 0 ? JsonDeserializer.Deserialize<List<Drop>> (data) : new List<Drop> (0);
		}
	}
}
