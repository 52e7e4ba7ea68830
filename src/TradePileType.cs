/// <summary>
/// The four pile groups on the trade table.
/// </summary>
public enum TradePileType
{
	Player,
	PlayerOffer,
	NPCOffer,
	NPC,
}
