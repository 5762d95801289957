/*
 * Note formats, each with a fixed number and an EnumStringValue string.
 */
namespace Talverio.Api
{
	public enum DropNoteType
	{
		[EnumStringValue("code")] Code = 0,
		[EnumStringValue("markdown")] Markdown = 1,
		[EnumStringValue("plain")] Plain = 2,
		[EnumStringValue("textile")] Textile = 3,
	}
}
