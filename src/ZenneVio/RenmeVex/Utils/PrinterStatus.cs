namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Printer state, numbered as WMI's Win32_Printer.PrinterStatus.
    /// </summary>
    public enum PrinterStatus
    {
        Other = 1,
        Unknown,
        Idle,
        Printing,
        WarmUp,
        StoppedPrinting,
        Offline
    }
}
