using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using Solbetec;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SecurityAssessmentTool.Controls
{
    /// <summary>
    /// Interaction logic for CustomResultsSummaryControl.xaml
    /// </summary>
    public partial class CustomResultsSummaryControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Keep a limit to the number of characters per label.  
        /// Truncate on the nearest white space and add a trailing … so user knows that there are more characters that are hidden.
        /// </summary>
        private int maxCharsPerIndicators = 70;

        /// <summary>
        /// This is the most lines a severity's list shows. Above it, the first nine names are
        /// listed and line ten becomes "10. ...". For example, 14 warnings show names 1 to 9, then
        /// "10. ...".
        /// </summary>
        private int maxIndicatorsToDisplay = 10;


        /// <summary>
        /// A dependency property used to pass in the results from the Analysis page to generate the Results Summary Chart dynamically.
        /// </summary>
        public static readonly DependencyProperty CustomIndicatorsProperty =
           DependencyProperty.Register("CustomIndicators", typeof(List<ResIndicator>), typeof(CustomResultsSummaryControl), new PropertyMetadata(null));

        public List<ResIndicator> CustomIndicators
        {
            // No change callback is registered, so the list is read only on Loaded. Assigning it
            // afterwards does not rebuild the chart or the text.
            get { return (List<ResIndicator>)GetValue(CustomIndicatorsProperty); }
            set { SetValue(CustomIndicatorsProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CustomResultsSummaryControl()
        {
            InitializeComponent();

            // The XAML bindings for chart data, labels and brushes resolve against this control's
            // own properties.
            DataContext = this;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string resultsFoundPerSeverity;
        public string ResultsFoundPerSeverity
        {
            get { return resultsFoundPerSeverity; }
            set { resultsFoundPerSeverity = value; OnPropertyChanged(); }
        }

        private System.Windows.Media.Brush resultsFoundPerSeverityForeground;
        public System.Windows.Media.Brush ResultsFoundPerSeverityForeground
        {
            get { return resultsFoundPerSeverityForeground; }
            set { resultsFoundPerSeverityForeground = value; OnPropertyChanged(); }
        }

        private string customIndicatorsToDisplay;
        public string CustomIndicatorsToDisplay
        {
            get { return customIndicatorsToDisplay; }
            set { customIndicatorsToDisplay = value; OnPropertyChanged(); }
        }

        private int numberOfCustomIndicators;
        public int TotalNumberOfCustomIndicators
        {
            get { return numberOfCustomIndicators; }
            set { numberOfCustomIndicators = value; OnPropertyChanged(); }
        }

        private System.Windows.Media.Brush totalLabelForeground;
        public System.Windows.Media.Brush TotalLabelForeground
        {
            get { return totalLabelForeground; }
            set { totalLabelForeground = value; OnPropertyChanged(); }
        }

        private bool displayLabels;
        public bool DisplayLabels
        {
            get { return displayLabels; }
            set { displayLabels = value; OnPropertyChanged(); }
        }

        private Collection<DataPoint> data;
        public Collection<DataPoint> Data
        {
            get { return data; }
            set { data = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Helper class to manager the data that is used to populate the results summary pie chart.
        /// </summary>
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

        /// <summary>
        /// Create a mapping of severity to color instead of array indexing to insure that pie chart sections match the color found in the list view.
        /// </summary>
        private Dictionary<string, Color> colorPerSeverity = new Dictionary<string, Color>()
        {
            { Severity.Critical.ToString(), Color.FromArgb(125, 224, 1, 29)},
            { Severity.Warning.ToString(), Color.FromArgb(125, 234, 168, 1)},
            { Severity.Informational.ToString(), Color.FromArgb(125, 45, 106, 236)},
        };

        /// <summary>
        /// A dictionary containing the indicator names to display upto the maximum number of indicators to display per severity.
        /// </summary>
        private Dictionary<string, string> indicatorsPerSeverity;

        /// <summary>
        /// A dictionary containing the number of results per severity to display.
        /// </summary>
        private Dictionary<string, string> numOfResultsPerSeverity;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize the class but loading the data for the results summary pie chart based on the indicators results found.
        /// If no indicator results were found return an empty data collection.
        /// </summary>
        private void Initialize()
        {
            // A fresh collection is assigned first because both the empty state and GetData add to
            // it. Collection<T> raises no change events of its own, so only this assignment
            // notifies the chart.
            Data = new Collection<DataPoint>();

            // A null list and an empty list both take the grey empty state.
            if(CustomIndicators == null || CustomIndicators.Count == 0)
            {
                DisplayEmptyState();
                Logger.TraceInfo("No results to display");
                return;
            }

            Logger.TraceInfo($"IOEs.count = {CustomIndicators.Count}");

            GetData();

            // The centre total counts every indicator, whatever its severity.
            TotalNumberOfCustomIndicators = CustomIndicators.Count;
            TotalLabelForeground = Application.Current.TryFindResource("solid-greyscale-primary-100") as System.Windows.Media.SolidColorBrush;
            DisplayLabels = true;

            DisplayDefaultText();
        }

        /// <summary>
        /// Loop through all the Severities and gather the information needed to display the results per indicator severity to the user.
        /// </summary>
        private void GetData()
        {
            // Enum.GetValues yields every severity, including those with no results. Each one
            // therefore gets a data point, possibly zero, and an entry in both text dictionaries,
            // which are emptied first so that a later load replaces the texts of an earlier one.
            indicatorsPerSeverity?.Clear();
            numOfResultsPerSeverity?.Clear();
            foreach (var severity in Enum.GetValues(typeof(SecurityAssessmentTool.IndicatorsStore.Severity)))
            {
                List<ResIndicator> indicatorsPerSeverity = CustomIndicators.FindAll(i => i.Severity == (Severity)severity);
                // The argument is the severity's name. Slice clicks and the colour and text
                // dictionaries are all keyed by that same string.
                Data.Add(new DataPoint(severity.ToString(), indicatorsPerSeverity.Count, GetColorPerSeverity(severity.ToString())));

                SetIndicatorsPerSeverity(severity.ToString(), indicatorsPerSeverity);
            }
        }

        /// <summary>
        /// For no indicators found case, make the donut chart gray and display "No Indicators Found" in the center.
        /// </summary>
        private void DisplayEmptyState()
        {
            // A single point of value 1 draws a full grey ring, and labels are hidden because that
            // value is not a count. Its argument matches no severity key, so clicking it shows "No
            // Indicators Found".
            Data.Add(new DataPoint("No IOEs found", 1, GetColorPerSeverity(null)));
            TotalNumberOfCustomIndicators = 0;
            DisplayLabels = false;
            TotalLabelForeground = Application.Current.TryFindResource("solid-greyscale-primary-600") as System.Windows.Media.SolidColorBrush;
            ResultsFoundPerSeverity = "No Indicators Found";
            ResultsFoundPerSeverityForeground = Application.Current.TryFindResource("solid-greyscale-primary-100") as System.Windows.Media.SolidColorBrush;
            CustomIndicatorsToDisplay = string.Empty;
        }

        /// <summary>
        /// Used to display list of indicators per severity found,  so we display whatever severity type has at least one indicator result.  Critical > Warning > Informational in priority order.
        /// </summary>
        private void DisplayDefaultText()
        {
            // This picks the highest severity present, in the fixed order Critical, Warning,
            // Informational, whatever the enum's order.
            if (CustomIndicators.Any(i => i.Severity == Severity.Critical))
            {
                DisplayIndicatorsList(Severity.Critical.ToString());
            }
            else if (CustomIndicators.Any(i => i.Severity == Severity.Warning))
            {
                DisplayIndicatorsList(Severity.Warning.ToString());
            }
            else if (CustomIndicators.Any(i => i.Severity == Severity.Informational))
            {
                DisplayIndicatorsList(Severity.Informational.ToString());
            }
            else
            {
                ResultsFoundPerSeverity = string.Empty;
                CustomIndicatorsToDisplay = string.Empty;
            }
        }

        /// <summary>
        /// Display the list of indicators for each severity type on left mouse click.
        /// </summary>
        private void DisplayIndicatorsList(string severity)
        {
            string indicatorResultsFoundPerSeverity;
            // Keys come from SetIndicatorsPerSeverity. A name missing there, such as the
            // empty-state slice, shows the empty message and keeps the previous foreground.
            if (numOfResultsPerSeverity != null && numOfResultsPerSeverity.TryGetValue(severity, out indicatorResultsFoundPerSeverity))
            {
                ResultsFoundPerSeverity = indicatorResultsFoundPerSeverity;
            }
            else
            {
                ResultsFoundPerSeverity = $"No Indicators Found";
                CustomIndicatorsToDisplay = string.Empty;
                return;
            }
                
            // The opaque version of the slice colour makes the count text match its chart segment
            // without the transparency.
            ResultsFoundPerSeverityForeground = new SolidColorBrush(GetColorPerSeverity(severity, true));

            string indicatorsPerSeverity;
            if (this.indicatorsPerSeverity != null && this.indicatorsPerSeverity.TryGetValue(severity, out indicatorsPerSeverity))
            {
                CustomIndicatorsToDisplay = indicatorsPerSeverity;
            }
            else
            {
                CustomIndicatorsToDisplay = string.Empty;
            }
        }

        /// <summary>
        /// Gets the color in ARGB (Alpha, Red, Green, Blue) format for the severity specified for use in the pie chart and severity results label.
        /// </summary>
        /// <param name="rgbOnly">pass in true if you want to return only the R, G, B color attributes</param>
        private Color GetColorPerSeverity(string severity, bool rgbOnly = false)
        {
            if (severity == null)
            {
                //In the "no results found" case display a Gray colored pie chart and results label.
                return System.Windows.Media.Color.FromRgb(235, 237, 238);
            }

            // Chart colours are stored with alpha 125. rgbOnly rebuilds them with FromRgb, which
            // sets alpha 255.
            if (colorPerSeverity.TryGetValue(severity, out var color))
            {
                if (rgbOnly)
                {
                    return System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
                }
                else
                {
                    return color;
                }
            }
            // Severities without an entry in colorPerSeverity get the empty-state grey.
            return System.Windows.Media.Color.FromRgb(235, 237, 238);
        }

        /// <summary>
        /// Prepopulate the dictionary that will be used to store the indicator names per severity.
        /// </summary>
        private void SetIndicatorsPerSeverity(string severity, List<ResIndicator> indicators)
        {
            // Both dictionaries are created once and emptied by GetData, which then adds one
            // entry per severity to each.
            if (indicatorsPerSeverity == null)
            {
                indicatorsPerSeverity = new Dictionary<string, string>();
            }

            if (numOfResultsPerSeverity == null)
            {
                numOfResultsPerSeverity = new Dictionary<string, string>();
            }

            int numOfIndicators = indicators.Count;

            var indicatorsPerSeverityBuilder = new System.Text.StringBuilder();
            try
            {
                // Sorting by name keeps the shown subset and its numbering stable, whatever order
                // the results arrive in.
                List<ResIndicator> orderedIndicators = indicators.OrderBy(o => o.Name).ToList();

                //Only display the first ".maxIndicatorsToDisplay" indicators
                if (numOfIndicators <= maxIndicatorsToDisplay)
                {
                    //Display the indicator name on its own line with a blank line between each indicator for readability
                    for (int i = 0; i < orderedIndicators.Count; i++)
                    {
                        indicatorsPerSeverityBuilder.Append($"{i + 1}. {TruncateAtWord(orderedIndicators[i].Name)}\n\n");
                    }
                }
                else
                {
                    //Display the indicator name on its own line with a blank line between each indicator for readability, leaving space for the ... after the  maxIndicatorsToDisplay count.
                    for (int i = 0; i < maxIndicatorsToDisplay - 1; i++)
                    {
                        // Only maxIndicatorsToDisplay - 1 names are listed so the last numbered
                        // line can hold the ellipsis. These lines use a single newline, not the
                        // blank line used below the limit.
                        indicatorsPerSeverityBuilder.Append($"{i + 1}. {TruncateAtWord(orderedIndicators[i].Name)}\n");
                    }

                    indicatorsPerSeverityBuilder.Append($"{maxIndicatorsToDisplay}. ...");
                }
                
                // Singular wording is used only for exactly one; zero reads as "0 Critical
                // indicators found".
                string numResultsPerSeverity = (numOfIndicators == 1) ? $"{numOfIndicators} {severity} indicator found" : $"{numOfIndicators} {severity} indicators found";
                
                this.numOfResultsPerSeverity.Add(severity, numResultsPerSeverity);
                this.indicatorsPerSeverity.Add(severity, indicatorsPerSeverityBuilder.ToString());
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so one severity cannot stop GetData from
                // processing the rest.
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Ellipsizes the string so that it's displayed to a maximum of "maxCharsPerIndicators", including the ellipsis and truncates at the last whitespace possible 
        /// before reaching the 70 char limit to avoid cutting a word off half way.  
        /// </summary>
        /// <param name="input">The string to process to make sure it is at most 70 characters</param>
        /// <returns>An ellipsized string as needed</returns>

        private string TruncateAtWord(string input)
        {
            // Names shorter than the limit come back unchanged. A name of exactly 70 characters
            // still goes through truncation.
            if (input == null || input.Length < maxCharsPerIndicators)
            {
                return input;
            }

            // Search for the last white space, starting at the max char per indicator string limit
            var lastSpace = input.LastIndexOf(" ", maxCharsPerIndicators, StringComparison.InvariantCultureIgnoreCase);
            // LastIndexOf searches backward from index 70, so at most 70 characters precede the
            // ellipsis. With no space, or one only at index 0, it cuts hard at 70. For example, a
            // 90-character name whose last space before the limit is at 62 becomes its first 62
            // characters plus "…".
            return $"{input.Substring(0, lastSpace > 0 ? lastSpace : maxCharsPerIndicators).Trim()}…";
        }

        private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The casts assume sender is a GeometryRenderControl whose DataContext is a
            // SeriesPointPresentationData. Any other sender throws.
            GeometryRenderControl path = (GeometryRenderControl)sender;
            // The point's argument is the severity name set in GetData, which is the key
            // DisplayIndicatorsList looks up.
            string severity = ((DevExpress.Xpf.Charts.SeriesPointPresentationData)path.DataContext).SeriesPoint.Argument;

            DisplayIndicatorsList(severity);
        }
    }
}
