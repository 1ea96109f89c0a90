/*
 * A WPF user control that shows a score as a two-slice DevExpress chart with a main text and an
 * outer text. The dependency properties hold the score, the grade, the font sizes and the display
 * options. The constructor seeds the chart data and makes the control its own DataContext, so XAML
 * bindings resolve against these properties. On load, the data is rebuilt from Score and change
 * notifications are raised for the two computed texts. While the chart draws, the value slice is
 * colored from the grade and the other slice from an application resource.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using SecurityAssessmentTool.Common.Converters;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.Controls
{
    public partial class SummaryScoreControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These are registered with default metadata and no change callbacks. A Score set after
        /// Loaded therefore does not rebuild Data, and nothing raises PropertyChanged for MainText
        /// or OuterText.
        /// </summary>
        public static readonly DependencyProperty ScoreProperty = DependencyProperty.Register(nameof(Score), typeof(int), typeof(SummaryScoreControl), new PropertyMetadata(default(int)));
        public static readonly DependencyProperty GradeProperty = DependencyProperty.Register(nameof(Grade), typeof(Grade), typeof(SummaryScoreControl), new PropertyMetadata(default(Grade)));
        public static readonly DependencyProperty MainTextFontSizeProperty = DependencyProperty.Register(nameof(MainTextFontSize), typeof(int), typeof(SummaryScoreControl), new PropertyMetadata(default(int)));
        public static readonly DependencyProperty OuterTextFontSizeProperty = DependencyProperty.Register(nameof(OuterTextFontSize), typeof(int), typeof(SummaryScoreControl), new PropertyMetadata(default(int)));
        public static readonly DependencyProperty SummaryScoreSizeProperty = DependencyProperty.Register(nameof(SummaryScoreSize), typeof(SummaryScoreSize), typeof(SummaryScoreControl), new PropertyMetadata(default(SummaryScoreSize)));
        public static readonly DependencyProperty IsMainTextScoreProperty = DependencyProperty.Register(nameof(IsMainTextScore), typeof(bool), typeof(SummaryScoreControl), new PropertyMetadata(default(bool)));
        public static readonly DependencyProperty ShowOuterEllipseProperty = DependencyProperty.Register(nameof(ShowOuterEllipse), typeof(bool), typeof(SummaryScoreControl), new PropertyMetadata(default(bool)));
        public int Score
        {
            get { return (int)GetValue(ScoreProperty); }
            set { SetValue(ScoreProperty, value); }
        }

        public Grade Grade
        {
            get { return (Grade)GetValue(GradeProperty); }
            set { SetValue(GradeProperty, value); }
        }

        public bool IsMainTextScore
        {
            get { return (bool)GetValue(IsMainTextScoreProperty); }
            set { SetValue(IsMainTextScoreProperty, value); }
        }

        public bool ShowOuterEllipse
        {
            get { return (bool)GetValue(ShowOuterEllipseProperty); }
            set { SetValue(ShowOuterEllipseProperty, value); }
        }
        
        /// <summary>
        /// When IsMainTextScore is true this returns the int Score, otherwise the Grade. It is a
        /// plain CLR property, so bindings only see a new value when UserControl_Loaded raises
        /// PropertyChanged for it.
        /// </summary>
        public object MainText
        {
            get => (bool)GetValue(IsMainTextScoreProperty) ? (object)(int)GetValue(ScoreProperty) : (Grade)GetValue(GradeProperty);
            set => SetValue(IsMainTextScoreProperty, value);
        }

        /// <summary>
        /// This mirrors MainText, so one text always shows the score and the other the grade.
        /// </summary>
        public object OuterText
        {
            get => (bool)GetValue(IsMainTextScoreProperty) ? (object)(Grade)GetValue(GradeProperty) : (int)GetValue(ScoreProperty);
            set => SetValue(IsMainTextScoreProperty, value);
        }

        public int MainTextFontSize
        {
            get { return (int)GetValue(MainTextFontSizeProperty); }
            set { SetValue(MainTextFontSizeProperty, value); }
        }

        public int OuterTextFontSize
        {
            get { return (int)GetValue(OuterTextFontSizeProperty); }
            set { SetValue(OuterTextFontSizeProperty, value); }
        }

        public SummaryScoreSize SummaryScoreSize
        {
            get { return (SummaryScoreSize)GetValue(SummaryScoreSizeProperty); }
            set { SetValue(SummaryScoreSizeProperty, value); }
        }


        /// <summary>
        /// The chart binds to this one collection instance. InitData refills it in place rather
        /// than replacing it, and the setter is private.
        /// </summary>
        public ObservableCollection<DataPoint> Data { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public SummaryScoreControl()
        {
            InitializeComponent();
            // These placeholder points fill the chart before Loaded. The first point's argument is
            // "Score", not "Value", so the draw handler gives both placeholder slices the resource
            // color.
            Data = new ObservableCollection<DataPoint>()
            {
                new DataPoint("Score", 0),
                new DataPoint("Empty", 100)
            };
            // Setting the control itself as DataContext lets the chart and the texts bind straight
            // to Data, MainText and the other properties.
            DataContext = this;
        }

        /// <summary>
        /// This splits a 0–100 range into two slices. For example, value 72 gives "Value" 72 and
        /// "Empty" 28. A value above 100 makes "Empty" negative.
        /// </summary>
        private void InitData(int value)
        {
            Data.Clear();
            Data.Add(new DataPoint("Value", value));
            Data.Add(new DataPoint("Empty", 100 - value));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData(Score);
            // The texts are read again here, after the page has set IsMainTextScore, Score and Grade.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MainText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OuterText)));
        }

        private void ChartControl_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            var drawOptions = e.DrawOptions;
            if (drawOptions == null)
            {
                return;
            }

            // The argument string picks the color, so it must match the name used in InitData.
            if (e.SeriesPoint.Argument == "Value")
            {
                var converter = new IntToBrushConverter();
                var solidBrush = converter.Convert(Grade, null, null, null) as SolidColorBrush;
                // The grade's brush color keeps its RGB, but alpha is set to 30 of 255, which
                // draws the value slice mostly transparent.
                var color = Color.FromArgb(30, solidBrush.Color.R, solidBrush.Color.G, solidBrush.Color.B);
                drawOptions.Color = color;
            }
            else
            {
                drawOptions.Color = (Color)Application.Current.TryFindResource("default-color-100");
            }
        }

        /// <summary>
        /// This is an immutable argument–value pair. The argument names the slice and the value
        /// sets its size.
        /// </summary>
        public class DataPoint
        {
            public DataPoint(string argument, double value)
            {
                Argument = argument;
                Value = value;
            }

            public string Argument { get; private set; }
            public double Value { get; private set; }
        }
    }
}
