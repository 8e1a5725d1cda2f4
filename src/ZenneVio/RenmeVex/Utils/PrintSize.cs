namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Photo size laid out on a print page by PrintHelper.
    /// </summary>
    public enum PrintSize
    {
        FullPage,
        Size8X10,
        Size5X7,
        Size4X6,
        Size2X3,
        Wallet,
        VerCard,
        HorCard
    }
}
