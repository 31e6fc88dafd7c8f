using System.ComponentModel;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// A data set as an item of the data set selector's lists. Checking it for comparison adds
    /// its data set to the stock chart's comparison data sets; unchecking removes it.
    /// </summary>
    public class DataSetWrapper : INotifyPropertyChanged
    {
        private readonly StockChart _stockChart;
        private bool _isCompared;

        public DataSetWrapper(StockChart stockChart, DataSet dataSet)
        {
            _stockChart = stockChart;
            DataSet = dataSet;
            _isCompared = stockChart.ComparisonDataSets.Contains(dataSet);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataSet DataSet { get; private set; }

        public string Title
        {
            get { return DataSet.Title; }
        }

        public bool IsCompared
        {
            get { return _isCompared; }
            set
            {
                if (_isCompared == value)
                    return;
                _isCompared = value;
                if (value && !_stockChart.ComparisonDataSets.Contains(DataSet))
                    _stockChart.ComparisonDataSets.Add(DataSet);
                else if (!value)
                    _stockChart.ComparisonDataSets.Remove(DataSet);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsCompared"));
            }
        }
    }
}
