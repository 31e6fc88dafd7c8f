using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using AlvaTro.Windows.Stock.Util;

namespace AlvaTro.Windows.Stock.Data
{
    /// <summary>
    /// A set of dated items read from ItemsSource through the member paths, and grouped into
    /// every interval from its data precision up to a year. The data is read again on the first
    /// read after ItemsSource or a path changed, so the order in which they are set does not
    /// matter.
    /// </summary>
    public class DataSet : INotifyPropertyChanged
    {
        private string _title;
        private IEnumerable _itemsSource;
        private string _dateMemberPath;
        private string _valueMemberPath;
        private string _openMemberPath;
        private string _highMemberPath;
        private string _lowMemberPath;
        private string _closeMemberPath;
        private string _volumeMemberPath;
        private string _boxTopMemberPath;
        private string _boxPocMemberPath;
        private string _boxBotMemberPath;
        private bool _dataInvalid = true;
        private DataGroupingInterval _dataPrecision;
        private Dictionary<DataGroupingInterval, AggregateDataSet> _aggregateData;
        private ObservableCollection<EventDataItem> _events = new ObservableCollection<EventDataItem>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shown by the data set selector, and by the legend for comparison graphs.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set { _itemsSource = value; InvalidateData(); }
        }

        public string DateMemberPath
        {
            get { return _dateMemberPath; }
            set { _dateMemberPath = value; InvalidateData(); }
        }

        public string ValueMemberPath
        {
            get { return _valueMemberPath; }
            set { _valueMemberPath = value; InvalidateData(); }
        }

        public string OpenMemberPath
        {
            get { return _openMemberPath; }
            set { _openMemberPath = value; InvalidateData(); }
        }

        public string HighMemberPath
        {
            get { return _highMemberPath; }
            set { _highMemberPath = value; InvalidateData(); }
        }

        public string LowMemberPath
        {
            get { return _lowMemberPath; }
            set { _lowMemberPath = value; InvalidateData(); }
        }

        public string CloseMemberPath
        {
            get { return _closeMemberPath; }
            set { _closeMemberPath = value; InvalidateData(); }
        }

        public string VolumeMemberPath
        {
            get { return _volumeMemberPath; }
            set { _volumeMemberPath = value; InvalidateData(); }
        }

        public string BoxTopMemberPath
        {
            get { return _boxTopMemberPath; }
            set { _boxTopMemberPath = value; InvalidateData(); }
        }

        public string BoxPocMemberPath
        {
            get { return _boxPocMemberPath; }
            set { _boxPocMemberPath = value; InvalidateData(); }
        }

        public string BoxBotMemberPath
        {
            get { return _boxBotMemberPath; }
            set { _boxBotMemberPath = value; InvalidateData(); }
        }

        /// <summary>
        /// The events of this data set, shown by its graphs whose ShowDataSetEvents is on.
        /// </summary>
        public ObservableCollection<EventDataItem> Events
        {
            get { return _events; }
        }

        /// <summary>
        /// The coarsest interval at which no two raw dates fall into one bucket; Raw when there is
        /// none or no data.
        /// </summary>
        public DataGroupingInterval DataPrecision
        {
            get { EnsureData(); return _dataPrecision; }
        }

        /// <summary>
        /// The raw items (under Raw) and the items grouped by each interval from DataPrecision up
        /// to Year.
        /// </summary>
        public Dictionary<DataGroupingInterval, AggregateDataSet> AggregateData
        {
            get { EnsureData(); return _aggregateData; }
        }

        private void InvalidateData()
        {
            _dataInvalid = true;
            OnPropertyChanged("AggregateData");
            OnPropertyChanged("DataPrecision");
        }

        private void EnsureData()
        {
            if (_dataInvalid)
            {
                _dataInvalid = false;
                SetRawItems(ReadItems());
            }
        }

        private List<AggregateDataItem> ReadItems()
        {
            var items = new List<AggregateDataItem>();
            if (ItemsSource == null || string.IsNullOrEmpty(DateMemberPath))
                return items;

            foreach (var source in ItemsSource)
            {
                var item = new AggregateDataItem() { Date = Convert.ToDateTime(DataBinder.Eval(source, DateMemberPath), CultureInfo.CurrentCulture) };

                double value = ReadValue(source, ValueMemberPath);
                item.ValueOpen = item.ValueClose = item.ValueLow = item.ValueHigh = item.ValueSum = item.ValueAverage = value;
                double volume = ReadValue(source, VolumeMemberPath);
                item.VolumeOpen = item.VolumeClose = item.VolumeLow = item.VolumeHigh = item.VolumeSum = item.VolumeAverage = volume;
                item.Open = item.OpenSum = item.OpenAverage = ReadValue(source, OpenMemberPath);
                item.High = item.HighSum = item.HighAverage = ReadValue(source, HighMemberPath);
                item.Low = item.LowSum = item.LowAverage = ReadValue(source, LowMemberPath);
                item.Close = item.CloseSum = item.CloseAverage = ReadValue(source, CloseMemberPath);
                item.BoxTopClose = ReadValue(source, BoxTopMemberPath);
                item.BoxPocClose = ReadValue(source, BoxPocMemberPath);
                item.BoxBotClose = ReadValue(source, BoxBotMemberPath);
                items.Add(item);
            }
            return items;
        }

        private static double ReadValue(object source, string path)
        {
            if (string.IsNullOrEmpty(path))
                return double.NaN;
            object value = DataBinder.Eval(source, path);
            return value == null ? double.NaN : Convert.ToDouble(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Sorts the raw items by date, finds the data precision and groups the items into every
        /// interval from it up to Year, each grouped item dated at the start of its bucket.
        /// </summary>
        internal void SetRawItems(List<AggregateDataItem> rawItems)
        {
            _dataInvalid = false;
            var raw = new AggregateDataSet() { GroupingInterval = DataGroupingInterval.Raw, Items = rawItems.OrderBy(f => f.Date).ToList() };
            raw.SetDateIndices();

            _dataPrecision = DataGroupingInterval.Raw;
            for (var interval = DataGroupingInterval.Year; interval > DataGroupingInterval.Raw && raw.Items.Count > 0; interval--)
            {
                if (raw.Items.Select(f => f.Date.GetGroupingDateTime(interval)).Distinct().Count() == raw.Items.Count)
                {
                    _dataPrecision = interval;
                    break;
                }
            }

            _aggregateData = new Dictionary<DataGroupingInterval, AggregateDataSet>();
            _aggregateData[DataGroupingInterval.Raw] = raw;
            for (var interval = _dataPrecision > DataGroupingInterval.Raw ? _dataPrecision : DataGroupingInterval.HundredMilliseconds; interval <= DataGroupingInterval.Year; interval++)
            {
                var grouped = new AggregateDataSet() { GroupingInterval = interval };
                // Each bucket starts where the next raw item falls, so empty buckets are skipped,
                // and its raw items are handed on alone, so each raw item is read once.
                for (int index = 0; index < raw.Items.Count; )
                {
                    DateTime bucket = raw.Items[index].Date.GetGroupingDateTime(interval);
                    DateTime next = grouped.GetNextPeriodDate(bucket);
                    var period = new AggregateDataSet();
                    while (index < raw.Items.Count && raw.Items[index].Date < next)
                        period.Items.Add(raw.Items[index++]);
                    var item = period.GetAggregateDataForPeriod(bucket, next.AddTicks(-1));
                    item.Date = bucket;
                    grouped.Items.Add(item);
                }
                grouped.SetDateIndices();
                _aggregateData[interval] = grouped;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
