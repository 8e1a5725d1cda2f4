namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Whether a photo is wider than tall (Landscape) or taller than wide (Portrait).
    /// </summary>
    public enum ImageOrientation
    {
        Landscape,
        Portrait
    }
}
