/*
 * Stores one aggregated period of a price series and returns any stored figure by field and
 * aggregation kind. It holds the date, plain Open/High/Low/Close with a sum and an average for
 * each, a first/last/min/max/sum/average slot each for Value and Volume, and three box levels.
 * Nothing is computed here: callers fill the properties, then read them through GetValue or
 * through a delegate from FieldSelector. Both methods encode the same field-to-property mapping,
 * so a change to one must be mirrored in the other.
 */
using System;


namespace AlvaTro.Windows.Stock.Data
{
	public class AggregateDataItem
	{
		public DateTime Date { get; set; }

		public double Open { get; set; }

		public double OpenSum { get; set; }

		public double OpenAverage { get; set; }

		public double High { get; set; }

		public double HighSum { get; set; }

		public double HighAverage { get; set; }

		public double Low { get; set; }

		public double LowSum { get; set; }

		public double LowAverage { get; set; }

		public double Close { get; set; }

		public double CloseSum { get; set; }

		public double CloseAverage { get; set; }

		/// <summary>
		/// Alias of ValueClose with no storage of its own. Writing Value overwrites ValueClose, so
		/// whichever of the two is set last wins.
		/// </summary>
		public double Value
		{
			get { return ValueClose; }
			set { ValueClose = value; }
		}

		public double ValueOpen { get; set; }

		public double ValueClose { get; set; }

		public double ValueLow { get; set; }

		public double ValueHigh { get; set; }

		public double ValueSum { get; set; }

		public double ValueAverage { get; set; }

		/// <summary>
		/// Alias of VolumeClose with no storage of its own. Setting Volume and VolumeClose writes
		/// the same slot.
		/// </summary>
		public double Volume
		{
			get { return VolumeClose; }
			set { VolumeClose = value; }
		}

		public double VolumeOpen { get; set; }

		public double VolumeClose { get; set; }

		public double VolumeLow { get; set; }

		public double VolumeHigh { get; set; }

		public double VolumeSum { get; set; }

		public double VolumeAverage { get; set; }

		/// <summary>
		/// BoxTop, BoxPoc and BoxBot each alias their Close slot. These box fields have no
		/// per-aggregation variants.
		/// </summary>
		public double BoxTop
		{
			get { return BoxTopClose; }
			set { BoxTopClose = value; }
		}

		public double BoxTopClose { get; set; }

		public double BoxPoc
		{
			get { return BoxPocClose; }
			set { BoxPocClose = value; }
		}

		public double BoxPocClose { get; set; }

		public double BoxBot
		{
			get { return BoxBotClose; }
			set { BoxBotClose = value; }
		}

		public double BoxBotClose { get; set; }

		/// <summary>
		/// Returns the slot matching field and periodValue. For the four price fields, First, Last,
		/// Min and Max all return the single stored price, and only Sum and Average read separate
		/// properties. For example, (Low, Max) yields Low, and (High, Sum) yields HighSum. Value
		/// and Volume map each aggregation to its own slot.
		/// </summary>
		public double GetValue(DataItemField field, PeriodValue periodValue)
		{
			switch (field)
			{
				// An unrecognised periodValue falls through the discard arm to the plain price,
				// here Open.
				case DataItemField.Open:
					return periodValue switch
					{
						PeriodValue.First => Open,
						PeriodValue.Last => Open,
						PeriodValue.Min => Open,
						PeriodValue.Max => Open,
						PeriodValue.Sum => OpenSum,
						PeriodValue.Average => OpenAverage,
						_ => Open
					};
				case DataItemField.High:
					return periodValue switch
					{
						PeriodValue.First => High,
						PeriodValue.Last => High,
						PeriodValue.Min => High,
						PeriodValue.Max => High,
						PeriodValue.Sum => HighSum,
						PeriodValue.Average => HighAverage,
						_ => High
					};
				case DataItemField.Low:
					return periodValue switch
					{
						PeriodValue.First => Low,
						PeriodValue.Last => Low,
						PeriodValue.Min => Low,
						PeriodValue.Max => Low,
						PeriodValue.Sum => LowSum,
						PeriodValue.Average => LowAverage,
						_ => Low
					};
				case DataItemField.Close:
					return periodValue switch
					{
						PeriodValue.First => Close,
						PeriodValue.Last => Close,
						PeriodValue.Min => Close,
						PeriodValue.Max => Close,
						PeriodValue.Sum => CloseSum,
						PeriodValue.Average => CloseAverage,
						_ => Close
					};
				// Volume mirrors Value: First reads VolumeOpen, Last reads VolumeClose, and an
				// unrecognised periodValue falls back to VolumeClose.
				case DataItemField.Volume:
					return periodValue switch
					{
						PeriodValue.First => VolumeOpen,
						PeriodValue.Last => VolumeClose,
						PeriodValue.Min => VolumeLow,
						PeriodValue.Max => VolumeHigh,
						PeriodValue.Sum => VolumeSum,
						PeriodValue.Average => VolumeAverage,
						_ => VolumeClose
					};
				// The box fields ignore periodValue and always return their Close slot.
				case DataItemField.BoxTop:
					return BoxTopClose;
				case DataItemField.BoxPoc:
					return BoxPocClose;
				case DataItemField.BoxBot:
					return BoxBotClose;
				// Value shares this branch with any DataItemField not listed above, so an unlisted
				// field reads the Value slots rather than throwing.
				case DataItemField.Value:
				default:
					return periodValue switch
					{
						PeriodValue.First => ValueOpen,
						PeriodValue.Last => ValueClose,
						PeriodValue.Min => ValueLow,
						PeriodValue.Max => ValueHigh,
						PeriodValue.Sum => ValueSum,
						PeriodValue.Average => ValueAverage,
						_ => ValueClose
					};
			}
		}

		/// <summary>
		/// Performs the same mapping as GetValue but resolves the switch once and returns a lambda.
		/// The caller can then apply it across many items, for instance in a Select or Max, without
		/// re-evaluating field and periodValue per item. The lambda does no null check on its
		/// argument.
		/// </summary>
		public static Func<AggregateDataItem, double> FieldSelector(DataItemField field, PeriodValue periodValue)
		{
			switch (field)
			{
				case DataItemField.Open:
					return periodValue switch
					{
						PeriodValue.First => f => f.Open,
						PeriodValue.Last => f => f.Open,
						PeriodValue.Min => f => f.Open,
						PeriodValue.Max => f => f.Open,
						PeriodValue.Sum => f => f.OpenSum,
						PeriodValue.Average => f => f.OpenAverage,
						_ => f => f.Open
					};
				case DataItemField.High:
					return periodValue switch
					{
						PeriodValue.First => f => f.High,
						PeriodValue.Last => f => f.High,
						PeriodValue.Min => f => f.High,
						PeriodValue.Max => f => f.High,
						PeriodValue.Sum => f => f.HighSum,
						PeriodValue.Average => f => f.HighAverage,
						_ => f => f.High
					};
				case DataItemField.Low:
					return periodValue switch
					{
						PeriodValue.First => f => f.Low,
						PeriodValue.Last => f => f.Low,
						PeriodValue.Min => f => f.Low,
						PeriodValue.Max => f => f.Low,
						PeriodValue.Sum => f => f.LowSum,
						PeriodValue.Average => f => f.LowAverage,
						_ => f => f.Low
					};
				case DataItemField.Close:
					return periodValue switch
					{
						PeriodValue.First => f => f.Close,
						PeriodValue.Last => f => f.Close,
						PeriodValue.Min => f => f.Close,
						PeriodValue.Max => f => f.Close,
						PeriodValue.Sum => f => f.CloseSum,
						PeriodValue.Average => f => f.CloseAverage,
						_ => f => f.Close
					};
				case DataItemField.Volume:
					return periodValue switch
					{
						PeriodValue.First => f => f.VolumeOpen,
						PeriodValue.Last => f => f.VolumeClose,
						PeriodValue.Min => f => f.VolumeLow,
						PeriodValue.Max => f => f.VolumeHigh,
						PeriodValue.Sum => f => f.VolumeSum,
						PeriodValue.Average => f => f.VolumeAverage,
						_ => f => f.VolumeClose
					};
				// As in GetValue, periodValue is not consulted for the box fields.
				case DataItemField.BoxTop:
					return f => f.BoxTopClose;
				case DataItemField.BoxPoc:
					return f => f.BoxPocClose;
				case DataItemField.BoxBot:
					return f => f.BoxBotClose;
				// Default branch: unlisted fields fall back to the Value slots, matching GetValue.
				case DataItemField.Value:
				default:
					return periodValue switch
					{
						PeriodValue.First => f => f.ValueOpen,
						PeriodValue.Last => f => f.ValueClose,
						PeriodValue.Min => f => f.ValueLow,
						PeriodValue.Max => f => f.ValueHigh,
						PeriodValue.Sum => f => f.ValueSum,
						PeriodValue.Average => f => f.ValueAverage,
						_ => f => f.ValueClose
					};
			}
		}
	}
}
