using DevExpress.Xpf.Charts;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace SecurityAssessmentTool.Controls
{
	public partial class IOCsResultsSummaryControl : UserControl, INotifyPropertyChanged
	{
		public class DataPoint
		{
			public string Argument { get; private set; }

			public double Value { get; private set; }

			public Color Color { get; private set; }

			public DataPoint(string argument, double value, Color color)
			{
				Argument = argument;
				Value = value;
				Color = color;
			}
		}

		public static readonly DependencyProperty IndicatorsOfCompromiseProperty = DependencyProperty.Register("IndicatorsOfCompromise", typeof(List<ResIndicator>), typeof(IOCsResultsSummaryControl), new PropertyMetadata(null));

		private const string BottomStr = "Bottom";

		private const string NoIOCsFoundStr = "No IOCs found";

		private string resultsFoundPerSeverity;

		private string resultsBottomTextPerSeverity;

		private string iocsToDisplay;

		private int numberOfIOCs;

		private bool displayLabels;

		private Brush resultsFoundPerSeverityForeground;

		private Brush totalLabelForeground;

		private Collection<DataPoint> data;

		private Dictionary<string, Color> colorPerSeverity = new Dictionary<string, Color>
		{
			{
				Severity.Critical.ToString(),
				Color.FromArgb(125, 224, 1, 29)
			},
			{
				Severity.Warning.ToString(),
				Color.FromArgb(125, 234, 168, 1)
			},
			{
				Severity.Informational.ToString(),
				Color.FromArgb(125, 45, 106, 236)
			}
		};

		private Dictionary<string, string> indicatorsPerSeverity;

		private Dictionary<string, string> numOfResultsPerSeverity;

		private int maxIndicatorsToDisplay = 3;

		private int maxCharsPerIndicators = 70;

		public List<ResIndicator> IndicatorsOfCompromise
		{
			get
			{
				return (List<ResIndicator>)GetValue(IndicatorsOfCompromiseProperty);
			}
			set
			{
				SetValue(IndicatorsOfCompromiseProperty, value);
			}
		}

		public Collection<DataPoint> Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
				OnPropertyChanged("Data");
			}
		}

		public string BottomViewReportText => " - Click \"View report\" for all";

		public string ResultsFoundPerSeverity
		{
			get
			{
				return resultsFoundPerSeverity;
			}
			set
			{
				resultsFoundPerSeverity = value;
				OnPropertyChanged("ResultsFoundPerSeverity");
			}
		}

		public string ResultsBottomTextPerSeverity
		{
			get
			{
				return resultsBottomTextPerSeverity;
			}
			set
			{
				resultsBottomTextPerSeverity = value;
				OnPropertyChanged("ResultsBottomTextPerSeverity");
			}
		}

		public Brush ResultsFoundPerSeverityForeground
		{
			get
			{
				return resultsFoundPerSeverityForeground;
			}
			set
			{
				resultsFoundPerSeverityForeground = value;
				OnPropertyChanged("ResultsFoundPerSeverityForeground");
			}
		}

		public string IOCsToDisplay
		{
			get
			{
				return iocsToDisplay;
			}
			set
			{
				iocsToDisplay = value;
				OnPropertyChanged("IOCsToDisplay");
			}
		}

		public int TotalNumberOfIOCs
		{
			get
			{
				return numberOfIOCs;
			}
			set
			{
				numberOfIOCs = value;
				OnPropertyChanged("TotalNumberOfIOCs");
			}
		}

		public Brush TotalLabelForeground
		{
			get
			{
				return totalLabelForeground;
			}
			set
			{
				totalLabelForeground = value;
				OnPropertyChanged("TotalLabelForeground");
			}
		}

		public bool DisplayLabels
		{
			get
			{
				return displayLabels;
			}
			set
			{
				displayLabels = value;
				OnPropertyChanged("DisplayLabels");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IOCsResultsSummaryControl()
		{
			InitializeComponent();
			DataContext = this;
		}

		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();
		}

		private void Initialize()
		{
			Data = new Collection<DataPoint>();
			if (IndicatorsOfCompromise == null || IndicatorsOfCompromise.Count == 0)
			{
				DisplayEmptyState();
				Solbetec.Logger.TraceInfo("No results to display");
			}
			else
			{
				Solbetec.Logger.TraceInfo($"IndicatorsOfCompromise.count = {IndicatorsOfCompromise.Count}");
				GetData();
				TotalNumberOfIOCs = IndicatorsOfCompromise.Count;
				TotalLabelForeground = Application.Current.TryFindResource("solid-greyscale-primary-100") as SolidColorBrush;
				DisplayLabels = true;
				DisplayDefaultText();
			}
		}

		private void GetData()
		{
			indicatorsPerSeverity?.Clear();
			numOfResultsPerSeverity?.Clear();
			foreach (object severity in Enum.GetValues(typeof(Severity)))
			{
				List<ResIndicator> indicatorsOfSeverity = IndicatorsOfCompromise.FindAll((ResIndicator i) => i.Severity == (Severity)severity);
				Data.Add(new DataPoint(severity.ToString(), indicatorsOfSeverity.Count, GetColorPerSeverity(severity.ToString())));
				SetIndicatorsPerSeverity(severity.ToString(), indicatorsOfSeverity);
			}
		}

		private void DisplayEmptyState()
		{
			Data.Add(new DataPoint("None", 1.0, GetColorPerSeverity(null)));
			TotalNumberOfIOCs = 0;
			DisplayLabels = false;
			TotalLabelForeground = Application.Current.TryFindResource("solid-greyscale-primary-600") as SolidColorBrush;
			ResultsFoundPerSeverity = NoIOCsFoundStr;
			ResultsFoundPerSeverityForeground = Application.Current.TryFindResource("solid-greyscale-primary-100") as SolidColorBrush;
			IOCsToDisplay = string.Empty;
			ResultsBottomTextPerSeverity = string.Empty;
		}

		private void DisplayDefaultText()
		{
			if (IndicatorsOfCompromise.Any((ResIndicator i) => i.Severity == Severity.Critical))
			{
				DisplayIndicatorsList(Severity.Critical.ToString());
			}
			else if (IndicatorsOfCompromise.Any((ResIndicator i) => i.Severity == Severity.Warning))
			{
				DisplayIndicatorsList(Severity.Warning.ToString());
			}
			else if (IndicatorsOfCompromise.Any((ResIndicator i) => i.Severity == Severity.Informational))
			{
				DisplayIndicatorsList(Severity.Informational.ToString());
			}
			else
			{
				ResultsFoundPerSeverity = string.Empty;
				IOCsToDisplay = string.Empty;
				ResultsBottomTextPerSeverity = string.Empty;
			}
		}

		private void DisplayIndicatorsList(string severity)
		{
			ResultsBottomTextPerSeverity = string.Empty;
			if (numOfResultsPerSeverity != null && numOfResultsPerSeverity.TryGetValue(severity, out var resultsText))
			{
				ResultsFoundPerSeverity = resultsText;
				if (numOfResultsPerSeverity.TryGetValue(severity + BottomStr, out var bottomText))
				{
					ResultsBottomTextPerSeverity = bottomText;
				}
			}
			else
			{
				ResultsFoundPerSeverity = NoIOCsFoundStr;
				IOCsToDisplay = string.Empty;
				return;
			}
			ResultsFoundPerSeverityForeground = new SolidColorBrush(GetColorPerSeverity(severity, rgbOnly: true));
			if (indicatorsPerSeverity != null && indicatorsPerSeverity.TryGetValue(severity, out var indicatorsText))
			{
				IOCsToDisplay = indicatorsText;
			}
			else
			{
				IOCsToDisplay = string.Empty;
			}
		}

		private Color GetColorPerSeverity(string severity, bool rgbOnly = false)
		{
			if (severity != null)
			{
				if (colorPerSeverity.TryGetValue(severity, out var color))
				{
					if (rgbOnly)
					{
						return Color.FromRgb(color.R, color.G, color.B);
					}
					return color;
				}
				return Color.FromRgb(235, 237, 238);
			}
			return Color.FromRgb(235, 237, 238);
		}

		private void SetIndicatorsPerSeverity(string severity, List<ResIndicator> indicators)
		{
			if (indicatorsPerSeverity == null)
			{
				indicatorsPerSeverity = new Dictionary<string, string>();
			}
			if (numOfResultsPerSeverity == null)
			{
				numOfResultsPerSeverity = new Dictionary<string, string>();
			}
			int count = indicators.Count;
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				List<ResIndicator> orderedIndicators = indicators.OrderBy((ResIndicator o) => o.Name).ToList();
				string bottomText = string.Empty;
				if (count <= maxIndicatorsToDisplay)
				{
					for (int i = 0; i < orderedIndicators.Count; i++)
					{
						stringBuilder.Append("• " + TruncateAtWord(orderedIndicators[i].Name) + "\n\n");
					}
				}
				else
				{
					for (int j = 0; j < maxIndicatorsToDisplay; j++)
					{
						stringBuilder.Append("• " + TruncateAtWord(orderedIndicators[j].Name) + "\n");
					}
					bottomText = $"{maxIndicatorsToDisplay}/{count} {severity} indicators";
				}
				string resultsText = $"{count} {severity}";
				numOfResultsPerSeverity.Add(severity, resultsText);
				if (!string.IsNullOrEmpty(bottomText))
				{
					numOfResultsPerSeverity.Add(severity + BottomStr, bottomText);
				}
				indicatorsPerSeverity.Add(severity, stringBuilder.ToString());
			}
			catch (Exception ex)
			{
				Solbetec.Logger.TraceError(ex);
			}
		}

		private string TruncateAtWord(string input)
		{
			if (input == null || input.Length < maxCharsPerIndicators)
			{
				return input;
			}
			int lastSpace = input.LastIndexOf(" ", maxCharsPerIndicators, StringComparison.InvariantCultureIgnoreCase);
			return $"{input.Substring(0, (lastSpace > 0) ? lastSpace : maxCharsPerIndicators).Trim()}…";
		}

		private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string severity = ((SeriesPointPresentationData)((GeometryRenderControl)sender).DataContext).SeriesPoint.Argument;
			DisplayIndicatorsList(severity);
		}
	}
}
