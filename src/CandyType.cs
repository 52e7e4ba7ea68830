/// <summary>
/// The kinds of candy, in the order of CandyPile.pileOrder. Count must stay last; loops run to it.
/// </summary>
public enum CandyType
{
	ChocolateBar = 0,
	Jawbreaker,
	Lollipop,
	Snake,
	FakeTeeth,
	Count,
}
