namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Colour mode of a printer, numbered as the DEVMODE dmColor values.
    /// </summary>
    public enum PrintColor
    {
        MONOCHROME = 1,
        COLOR = 2
    }
}
