namespace Widow.Analytics
{
    /// <summary>
    /// Keys of the values an AnalyticsBuilder carries to the providers.
    /// </summary>
    public enum DataType
    {
        Action,
        AdConclusion,
        AdType,
        Affiliation,
        Category,
        Currency,
        Game,
        ItemAmount,
        ItemCategory,
        ItemID,
        ItemName,
        Label,
        LevelName,
        PaymentMethod,
        RegisteringTo,
        TransactionId,
        Value
    }
}
