/*
 * Operation whose result is a CreateDropResult parsed from the JSON body. Title is only stored
 * here, and parsing ignores both it and the headers.
 */
using System.Net;

namespace Talverio.Api
{
	public class CreateDropOperation : AbstractServerOperation<CreateDropResult>
	{
		public string Title { get; private set; }
		
		public CreateDropOperation (string id, string title = null) : base (id)
		{
			Title = title;
		}

		protected override CreateDropResult ParseResponse (WebHeaderCollection headers, byte[] data)
		{
			return JsonDeserializer.Deserialize<CreateDropResult>(data);
		}
	}
}
