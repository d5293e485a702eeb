// Stand-in for the toolkit's BusyIndicator, which no package registry here serves. It holds only
// the members that MainWindow.xaml sets: it shows its content and, while IsBusy, shows BusyContent
// over it once DisplayAfter (milliseconds) has passed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator));
        /// <summary>
        /// DisplayAfter here is an int read as milliseconds, while the toolkit's own DisplayAfter
        /// is a TimeSpan.
        /// </summary>
        public static readonly DependencyProperty DisplayAfterProperty = DependencyProperty.Register("DisplayAfter", typeof(int), typeof(BusyIndicator), new PropertyMetadata(0));

        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private FrameworkElement _busy;

        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public BusyIndicator()
        {
            _timer.Tick += (s, e) => { _timer.Stop(); MostrarBusy(true); };
        }

        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public object BusyContent { get { return GetValue(BusyContentProperty); } set { SetValue(BusyContentProperty, value); } }
        public int DisplayAfter { get { return (int)GetValue(DisplayAfterProperty); } set { SetValue(DisplayAfterProperty, value); } }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _busy = GetTemplateChild("PART_Busy") as FrameworkElement;
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BusyIndicator indicator = (BusyIndicator)d;
            indicator._timer.Stop();
            indicator.MostrarBusy(false);
            if (indicator.IsBusy)
            {
                indicator._timer.Interval = TimeSpan.FromMilliseconds(indicator.DisplayAfter);
                indicator._timer.Start();
            }
        }

        private void MostrarBusy(bool visivel)
        {
            // This stub shows and hides a PART_Busy element directly, where the toolkit switches
            // visual states.
            if (_busy != null)
                _busy.Visibility = visivel ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
