namespace ZenneVio.RenmeVex.LogHandler
{
    /// <summary>
    /// Writes one log line through System.Diagnostics.Trace, marked with its level. A message that holds
    /// "{0}" is formatted with its arguments; any other is written as it stands, with its arguments after it.
    /// </summary>
    public static class Trace
    {
        public static void Information(string message, params object[] args)
        {
            Write("Information", message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            Write("Warning", message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Write("Error", message, args);
        }

        private static void Write(string level, string message, object[] args)
        {
            if (args != null && args.Length > 0)
            {
                message = message.Contains("{0}") ? string.Format(message, args) : message + " " + string.Join(" ", args);
            }
            System.Diagnostics.Trace.WriteLine(message, level);
        }
    }
}
