using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// This namespace contains classes used for data keeping and manipulation.
    /// </summary>
    [CompilerGenerated, DebuggerNonUserCode]
    internal class NamespaceDoc
    {
    }
}
