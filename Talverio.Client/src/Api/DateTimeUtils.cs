/*
 * Converts between DateTime values and milliseconds since the Unix epoch, producing DateTime
 * values of UTC kind.
 */
using System;

namespace Talverio.Api
{
	public class DateTimeUtils
    {
	    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
	    private DateTimeUtils() { }
	
	    public static long CurrentTimeInMilliseconds() {
		    return DateTimeToMilliseconds(DateTime.UtcNow);
	    }

	    /// <summary>
	    /// DateTime subtraction ignores Kind, so a local time is treated as if it were UTC; the
	    /// cast truncates, so 1.9 ms after the epoch gives 1.
	    /// </summary>
	    public static long DateTimeToMilliseconds(DateTime dateTime) {
		    return (long)(dateTime - UnixEpoch).TotalMilliseconds;
	    }

	    public static DateTime MillisecondsToDateTime(ulong milliseconds) {
		    return UnixEpoch.AddMilliseconds(milliseconds);
	    }

	    public static DateTime MillisecondsToDateTime(long milliseconds) {
		    return UnixEpoch.AddMilliseconds(milliseconds);
	    }
    }
}
