/*
 * Operation whose result is a Drop read from the JSON body, with the whole body also kept as UTF-8
 * text in Content.
 */
using System.Net;

namespace Talverio.Api
{
	public class ReadDropOperation : AbstractServerOperation<Drop>
	{
		public ReadDropOperation (string id) : base (id)
		{
		}

		protected override Drop ParseResponse (WebHeaderCollection headers, byte[] data)
		{
            var result = JsonDeserializer.Deserialize<Drop>(data);
            if (data.Length == 0)
            {
                // FinishSuccessfully catches this, so the operation ends unsuccessful with this
                // WebException as Error, and IsWebRequestError reports it as a web error.
                throw new WebException("Expected content not present", WebExceptionStatus.ReceiveFailure);
            }
            string content = TextUtils.ToString (data);
            result.Content = content;
			return result;
		}
	}
}
