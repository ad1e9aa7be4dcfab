/// <summary>
/// Six continent identifiers: AMESUR, AMENORTE, AFRICA, OCEANIA, ASIA and EUROPA.
/// </summary>
public enum contName
{
	AMESUR, AMENORTE, AFRICA, OCEANIA, ASIA, EUROPA
}
