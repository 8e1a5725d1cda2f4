using System;
using System.Runtime.InteropServices;

namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// The winspool.drv calls that PrintHelper makes. Windows only.
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// PRINTER_STATUS_ bits that mean an error: ERROR, PAPER_JAM, PAPER_OUT, PAPER_PROBLEM,
        /// OFFLINE, NO_TONER, USER_INTERVENTION and DOOR_OPEN.
        /// </summary>
        private const int PRINTER_ERROR_STATES = 0x00000002 | 0x00000008 | 0x00000010 | 0x00000040
            | 0x00000080 | 0x00040000 | 0x00100000 | 0x00400000;

        /// <summary>
        /// PRINTER_INFO_2 holds 13 pointers, then Attributes, Priority, DefaultPriority, StartTime
        /// and UntilTime before Status.
        /// </summary>
        private static readonly int StatusOffset = 13 * IntPtr.Size + 5 * 4;

        /// <summary>
        /// DEVMODEW: dmDeviceName (64 bytes), four WORDs, dmFields and the 16-byte printer union
        /// come before dmColor.
        /// </summary>
        private const int DmColorOffset = 92;
        private const int DM_OUT_BUFFER = 2;

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// With a null buffer, length receives the characters needed, the terminating null included.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetDefaultPrinter([Out] char[] buffer, out int length);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr hWnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        /// <summary>
        /// Reads the printer's status through GetPrinter level 2; true when an error bit is set.
        /// </summary>
        public static bool IsPrinterError(IntPtr hPrinter)
        {
            int needed;
            GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out needed);
            if (needed <= 0)
            {
                return false;
            }

            IntPtr info = Marshal.AllocHGlobal(needed);
            try
            {
                if (!GetPrinter(hPrinter, 2, info, needed, out needed))
                {
                    return false;
                }
                return (Marshal.ReadInt32(info, StatusOffset) & PRINTER_ERROR_STATES) != 0;
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        /// <summary>
        /// Returns dmColor from the printer's DEVMODE, read through DocumentProperties.
        /// </summary>
        public static int GetPrinterColor(IntPtr hPrinter, string printerName)
        {
            int size = DocumentProperties(IntPtr.Zero, hPrinter, printerName, IntPtr.Zero, IntPtr.Zero, 0);
            if (size <= 0)
            {
                return (int)PrintColor.MONOCHROME;
            }

            IntPtr devMode = Marshal.AllocHGlobal(size);
            try
            {
                if (DocumentProperties(IntPtr.Zero, hPrinter, printerName, devMode, IntPtr.Zero, DM_OUT_BUFFER) < 0)
                {
                    return (int)PrintColor.MONOCHROME;
                }
                return Marshal.ReadInt16(devMode, DmColorOffset);
            }
            finally
            {
                Marshal.FreeHGlobal(devMode);
            }
        }
    }
}
