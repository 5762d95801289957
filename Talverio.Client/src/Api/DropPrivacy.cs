/*
 * Privacy levels, each with a fixed number and an EnumStringValue string.
 */
namespace Talverio.Api
{
	public enum DropPrivacy
	{
		[EnumStringValue("public")] Public = 0,
		[EnumStringValue("obscure")] Obscure = 1,
		[EnumStringValue("private")] Private = 2,
	}
}
