/*
 * Sizes the step indicator bar after its XAML loads: each ellipse gets a fixed size, and the
 * border's left and right thickness centres the row of steps within the window width, never going
 * below a minimum margin. The width comes from an application resource when one is present, else
 * the built-in default.
 */
using Solbetec;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SecurityAssessmentTool.Controls
{
    public partial class TopBarControl : UserControl
    {

        #region Members
        /// <summary>
        /// These values are static, so a width taken from the resource stays in effect for every
        /// later TopBarControl.
        /// </summary>
        private static int topAndBottomThickness = 25;
        private static double windowWidth = 840; //840 original PK size
        private static int distanceBetweenEllipses = 95;
        private static double ellipseHeightAndWidth = 24;
        private static int minLeftAndRightThickness = 100;
        #endregion

        public TopBarControl()
        {
            this.InitializeComponent();
            AdditionalStyling();
        }

        private void AdditionalStyling()
        {
            try
            {
                // The as-cast yields null when the resource is missing or not a double, leaving
                // the previous width in place.
                double? resourceWidth = Application.Current.TryFindResource("MainWindowWidthw") as double?;

                if (resourceWidth.HasValue)
                    windowWidth = (double)resourceWidth;

                // A missing StepEllipse style makes the next line throw, and the error is logged
                // and rethrown below.
                Style EllipseStyle = this.Resources["StepEllipse"] as Style;
                EllipseStyle.Setters.Add(new Setter(WidthProperty, ellipseHeightAndWidth));
                EllipseStyle.Setters.Add(new Setter(HeightProperty, ellipseHeightAndWidth));

                int stepsCount = ItemsControl.Items.Count;
                // With width 840 and 5 steps: (840 - 5*24 - 4*95) / 2 = 170, which exceeds 100, so
                // 170 is used; with 7 steps the result is 51, so the 100 minimum applies.
                int diffBetweenBorderAndFirstEllipsis = (int)((windowWidth - stepsCount * ellipseHeightAndWidth - distanceBetweenEllipses * (stepsCount - 1)) / 2);

                if (diffBetweenBorderAndFirstEllipsis > minLeftAndRightThickness)
                {
                    // Set the thickness of the border
                    MainBorder.BorderThickness = new Thickness(diffBetweenBorderAndFirstEllipsis, topAndBottomThickness, diffBetweenBorderAndFirstEllipsis, topAndBottomThickness);
                }
                else
                {
                    MainBorder.BorderThickness = new Thickness(minLeftAndRightThickness, topAndBottomThickness, minLeftAndRightThickness, topAndBottomThickness);
                }
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
                // Rethrowing after logging lets the exception escape the constructor, so the
                // control is never created.
                throw;
            }
        }
    }
}
