namespace DorvaVia
{
    /// <summary>
    /// Tournament kinds; the member name is sent as the "type" query value and matches
    /// Tournament.type.
    /// </summary>
    public enum TournamentType
    {
        Monthly,
        Historic
    }
}
