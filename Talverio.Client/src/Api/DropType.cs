/*
 * Drop kinds numbered 0 to 5, with no string values.
 */
namespace Talverio.Api
{
	public enum DropType
	{
		Link = 0, Note = 1, Image = 2, Audio = 3, Video = 4, File = 5
	}
}
