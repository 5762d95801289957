namespace Talverio.Api
{
	/// <summary>
	/// A structure that holds account drop list seeking options.
	/// </summary>
	public class ListFilter
	{
		/// <summary>
		/// The lowercased names are sent to the server as the type filter, so renaming a member
		/// changes the wire value.
		/// </summary>
		public enum FilterType
		{
			All,
			Link,
			Note,
			Audio,
			Video,
			Image,
			File
		}

		/// <summary>
		/// Amount and Offset default to 10 and 0. The query serializer leaves out zero values and
		/// the All type.
		/// </summary>
		public ushort Amount { get; set; }
		public uint Offset { get; set; }
		public FilterType Type { get; set; }

		/// <summary>
		/// Create new instanse of ListFilter. By default amount is 10 and offset is 0, all the types are fetched.
		/// </summary>
		public ListFilter (ushort amount = 10, uint startIndex = 0, FilterType type = FilterType.All)
		{
			this.Amount = amount;
			this.Offset = startIndex;
			this.Type = type;
		}
	}
}
