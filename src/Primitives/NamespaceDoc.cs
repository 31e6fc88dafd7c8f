namespace AlvaTro.Windows.Stock.Primitives
{
    /// <summary>
    /// Stores the basic primitives for chart composition.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
