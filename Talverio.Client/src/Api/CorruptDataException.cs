using System;
using System.Runtime.Serialization;

namespace Talverio.Api
{
	/// <summary>
	/// An exception supply that signifies a corrupt response data received from server.
	/// </summary>
	public class CorruptDataException : Exception, System.Runtime.Serialization.ISerializable
	{
		public CorruptDataException () : base ()
		{
		}

		public CorruptDataException (string message) : base (message)
		{
		}

		public CorruptDataException (string message, Exception innerException) : base (message, innerException)
		{
		}

		protected CorruptDataException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
	}
}
