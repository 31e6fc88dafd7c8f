using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AlvaTro.Windows.Stock
{
    /// <summary>
    /// This namespace contains all necessary classes to use AlvaTro for WPF functionality in your application. The most important classes are StockChart and DataSetSelector.
    /// </summary>
    [CompilerGenerated,DebuggerNonUserCode]
    internal class NamespaceDoc
    {
    }
}
