/*
 * Delete rules, each with a fixed number and an EnumStringValue string; the numbers run 0 to 8 in
 * declaration order.
 */
namespace Talverio.Api
{
	public enum DropDeleteType
	{
		[EnumStringValue("manual")] Manual = 0,
		[EnumStringValue("1hour")] OneHour = 1,
		[EnumStringValue("24hours")] TwentyFourHours = 2,
		[EnumStringValue("7days")] SevenDays = 3,
		[EnumStringValue("14days")] FourteenDays = 4,
		[EnumStringValue("30days")] ThirtyDays = 5,
		[EnumStringValue("lastView")] LastView = 6,
		[EnumStringValue("date")] ScheduledDate = 7,
		[EnumStringValue("afterX")] AfterX = 8,
	}
}
