/*
 * Delegate type that reads a value of type R from response headers.
 */
using System.Net;

namespace Talverio.Api
{
	public delegate R HeadersExtractor<R>(WebHeaderCollection headers);
}
