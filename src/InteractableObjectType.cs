/// <summary>
/// What an InteractableObject is, for the interact priority lists of the player and the children.
/// </summary>
public enum InteractableObjectType
{
	Door,
	Outhouse,
	StashLocation,
	Rock,
	Child,
}
