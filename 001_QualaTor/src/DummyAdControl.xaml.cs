/*
 * A user control that stands in for an ad: tapping one element throws an exception out of the tap
 * handler, and tapping another raises SwitchTapped for any subscriber.
 */
namespace QualaTor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class DummyAdControl : UserControl
    {
        public DummyAdControl()
        {
            InitializeComponent();
        }

        private void OnCrashTapped(object sender, GestureEventArgs e)
        {
            throw new Exception("Dummy ad crash tapped.");
        }

        private void OnSwitchTapped(object sender, GestureEventArgs e)
        {
            // Does nothing when no handler is subscribed.
            if (SwitchTapped != null) SwitchTapped();
        }

        public delegate void SwitchHandler();

        public event SwitchHandler SwitchTapped;
    }
}
