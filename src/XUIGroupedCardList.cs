/// <summary>
/// A list of cards shown in groups. Each group's special slots (such as the one that removes a
/// card) are told apart by UICardGroup.SpecialType.
/// </summary>
public sealed class XUIGroupedCardList
{
	public sealed class UICardGroup
	{
		public enum SpecialType
		{
			None,
			Remove
		}
	}
}
