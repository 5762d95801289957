/*
 * Account kinds, each with a fixed number and an EnumStringValue string.
 */
namespace Talverio.Api
{
	public enum AccountType
	{
		[EnumStringValue ("pro")] Pro = 0,
		[EnumStringValue ("regular")] Regular = 1,
		[EnumStringValue ("teams")] Teams = 2,
	}
}
