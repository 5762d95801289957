using Newtonsoft.Json;

namespace Talverio.Api
{
	/// <summary>
	/// A class that deserializes server JSON responses into Talverio.Client types.
	/// </summary>
	public class JsonDeserializer
	{
		public JsonDeserializer ()
		{
		}

		/// <summary>
		/// Returns default(T) for an empty or null-valued JSON string. Malformed JSON throws
		/// JsonReaderException.
		/// </summary>
		public static T Deserialize<T> (string data)
		{
			return JsonConvert.DeserializeObject<T> (data);
		}

		public static T Deserialize<T> (byte[] data)
		{
			var str = TextUtils.ToString (data);
			return Deserialize<T>(str);
		}
	}
}
