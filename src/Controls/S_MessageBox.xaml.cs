/*
 * Shows a custom message box window whose buttons are built from the data object's button list.
 * Each button carries its result in Tag; a click stores that result, closes the window when
 * CloseButtonOnCLick is true, then raises ButtonClicked. While the box is loaded, the
 * application's main window is dimmed to 0.4 opacity, and it is restored to 1 when closing begins.
 * The first close request is cancelled so that a 0.3-second fade-out can run, and the window then
 * closes for real. S_MessageBoxUpdate refills an open box with new data and buttons.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SecurityAssessmentTool.Controls
{
    public partial class S_MessageBox : Window
    {
        /// <summary>
        /// When false, a button click only sets Result and raises ButtonClicked, leaving the window
        /// open.
        /// </summary>
        public bool CloseButtonOnCLick { get;set; } = true;
        public EventHandler ButtonClicked;
        private DoubleAnimation anim;
        /// <summary>
        /// Set from the data's Type; Window_Loaded reads it to choose MinWidth instead of sizing
        /// the window to the title.
        /// </summary>
        bool optInFailed = false;
        public S_MessageBox(MessageBoxCommon.MessageBoxData messageBoxData)
        {
            InitializeComponent();
            DataContext = messageBoxData;

            AddButtons(messageBoxData.ButtonsList);
            //For the sake of drag the window
            MouseLeftButtonDown += GBar_MouseDown;


            // The owner and position setup runs only when this window's ToString text differs from
            // the main window's. An active main window becomes the owner so the box centres on it;
            // otherwise the main window's startup location is copied.
            if (!this.ToString().Equals(Application.Current.MainWindow.ToString()))
            {
                if (Application.Current.MainWindow.IsActive)
                {
                    Owner = Application.Current.MainWindow;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    WindowStartupLocation = Application.Current.MainWindow.WindowStartupLocation;
                }
            }

            if(messageBoxData.Type == MessageBoxCommon.MessageBoxType.OptInFailed)
            {
                optInFailed = true;
                return;
            }
            optInFailed = false;
        }

        public MessageBoxCommon.CustomMessageResult Result { get; set; }
        public MessageBoxCommon.MessageBoxType Type { get; set; }
        public bool ToggleSwitchVisible { get; set; }

        public void S_MessageBoxUpdate(MessageBoxCommon.MessageBoxData messageBoxData)
        {
            DataContext = messageBoxData;
            // The old buttons are cleared first, because AddButtons only appends.
            Buttons.Children.Clear();
            AddButtons(messageBoxData.ButtonsList);
            if (messageBoxData.Type == MessageBoxCommon.MessageBoxType.OptInFailed)
            {
                optInFailed = true;
                return;
            }
            optInFailed = false;
        }
        private void AddButtons(List<MessageBoxCommon.CustomMessageBoxButton> boxButtons)
        {
            //Add Buttons
            foreach (var btn in boxButtons)
            {
                // Tag holds the button's result, which Btn_Click casts back to
                // CustomMessageResult.
                var b = new SimpleButton()
                {
                    Content = btn.Caption.ToUpper(),
                    Tag = btn.Result,
                    DataContext= btn
                };
                b.Click += Btn_Click;
                DockPanel.SetDock(b, Dock.Right);
                Buttons.Children.Add(b);
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var b = (Button)sender;
            Result = (MessageBoxCommon.CustomMessageResult)b.Tag;
            if (CloseButtonOnCLick)
            {
                Close();
            }

            // This is raised after Close is called, so handlers run once the close and fade have
            // already been requested.
            ButtonClicked?.Invoke(sender, e);
        }

        private void GBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any exception from DragMove is swallowed so that a failed drag stays inside this
                // handler.
                DragMove();
            }
            catch
            {

            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxCommon.CustomMessageResult.Close;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The handler is detached first so that the Close call from the animation's Completed
            // handler is not cancelled again.
            this.Closing -= Window_Closing;
            SetMainwindowOpacity(1);

            // This cancels the first close; opacity animates to 0, and then Close runs with this
            // handler gone.
            e.Cancel = true;
            anim = new DoubleAnimation(0, TimeSpan.FromSeconds(0.3));
            anim.Completed += ((s, _) => this.Close());
            this.BeginAnimation(UIElement.OpacityProperty, anim);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var main = SetMainwindowOpacity(0.4);

            if(optInFailed ==true)
            {
                Width = MinWidth;
            }
            else
            {
                // Width is sized to the title; for example, a title 240 wide gives a window 300
                // wide.
                Width = txbTitle.ActualWidth + 60;
            }

            if (!Double.IsNaN(main.Width) && !Double.IsNaN(main.Height))
            {
                // The box is centred on the main window using an estimated height of bar, text and
                // 100. For example, main Top 100, Height 800 and an estimated height of 300 give
                // Top 350. Left is recomputed below from the assigned Width, and that value is the
                // one kept.
                Left = main.Left + (main.Width - this.ActualWidth) / 2;
                double overallHeight = gBar.ActualHeight + txbRichText.ActualHeight + 100;
                Top = main.Top + (main.Height - overallHeight) / 2;
                Left = main.Left + (main.Width - Width) / 2;
            }
        }

        /// <summary>
        /// Returns the main window so that Window_Loaded can position the box against it.
        /// </summary>
        private Window SetMainwindowOpacity(double opacity)
        {
            Window main = Application.Current.MainWindow;
            main.Opacity = opacity;
            return main;
        }
    }
}
