/*
 * Operation with no payload: ParseResponse always returns null, so success shows only in
 * IsSuccessful and StatusCode.
 */
using System.Net;

namespace Talverio.Api
{
	public class DeleteDropOperation : AbstractServerOperation<object>
	{
		public DeleteDropOperation (string id) : base (id)
		{
		}

        protected override object ParseResponse(WebHeaderCollection headers, byte[] data)
        {
            return null;
        }
    }
}
