/// <summary>
/// The two pile groups on the stash table.
/// </summary>
public enum StashPileType
{
	Player,
	Stash,
}
