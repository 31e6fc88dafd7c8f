using System.Windows;

namespace StockChartExample
{
    public partial class App : Application
    {
    }
}
