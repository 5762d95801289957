/*
 * Operation whose result is an Account read from the JSON response body; the headers are ignored.
 */
using System;
using System.Net;

namespace Talverio.Api
{
	public class AccountDetailsOperation : AbstractServerOperation<Account>
    {
	    public AccountDetailsOperation (String id) : base (id)
	    {
	    }

	    protected override Account ParseResponse (WebHeaderCollection headers, byte[] data)
	    {
		    return JsonDeserializer.Deserialize<Account> (data);
	    }
    }
}
