// Helper shared by the stand-ins of this project (not a package): records one line through StandIn.Record.
namespace StandIns
{
    using System.Linq;

    internal static class Say
    {
        /// <summary>Records "what: part | part ...", with line breaks inside the parts written as \n.</summary>
        internal static void Record(string what, params object[] parts)
        {
            StandIn.Record(parts.Length == 0 ? what : what + ": " + string.Join(" | ", parts.Select(p => (p?.ToString() ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n"))));
        }
    }
}
