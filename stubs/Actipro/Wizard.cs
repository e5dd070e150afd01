// Stand-in for the wizard control library's Wizard (see README): keeps its pages in order, shows
// the selected one above Back, Next, Finish and Cancel buttons (template in Themes/Generic.xaml),
// raises SelectedPageChanged on each move and the routed Finish event on Finish.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty SelectedPageProperty = DependencyProperty.Register(
            "SelectedPage", typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, OnSelectedPageChanged));
        public static readonly DependencyProperty BackButtonTextProperty = DependencyProperty.Register("BackButtonText", typeof(string), typeof(Wizard));
        public static readonly DependencyProperty NextButtonTextProperty = DependencyProperty.Register("NextButtonText", typeof(string), typeof(Wizard));
        public static readonly DependencyProperty FinishButtonTextProperty = DependencyProperty.Register("FinishButtonText", typeof(string), typeof(Wizard));
        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(Wizard));
        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(
            "Finish", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public event EventHandler<WizardSelectedPageChangeEventArgs> SelectedPageChanged;

        public event RoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }

        public WizardPage SelectedPage
        {
            get { return (WizardPage)GetValue(SelectedPageProperty); }
            set { SetValue(SelectedPageProperty, value); }
        }

        public string BackButtonText
        {
            get { return (string)GetValue(BackButtonTextProperty); }
            set { SetValue(BackButtonTextProperty, value); }
        }

        public string NextButtonText
        {
            get { return (string)GetValue(NextButtonTextProperty); }
            set { SetValue(NextButtonTextProperty, value); }
        }

        public string FinishButtonText
        {
            get { return (string)GetValue(FinishButtonTextProperty); }
            set { SetValue(FinishButtonTextProperty, value); }
        }

        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Hook("PART_Back", () => Move(-1));
            Hook("PART_Next", () => Move(1));
            Hook("PART_Finish", () => RaiseEvent(new RoutedEventArgs(FinishEvent, this)));
            Hook("PART_Cancel", () => Window.GetWindow(this)?.Close());
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedPage == null && Items.Count > 0)
            {
                SelectedPage = (WizardPage)Items[0];
            }
        }

        private void Hook(string partName, Action action)
        {
            if (GetTemplateChild(partName) is ButtonBase button)
            {
                button.Click += (sender, e) => action();
            }
        }

        private void Move(int step)
        {
            int index = Items.IndexOf(SelectedPage) + step;
            if (index >= 0 && index < Items.Count)
            {
                SelectedPage = (WizardPage)Items[index];
            }
        }

        private static void OnSelectedPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            wizard.SelectedPageChanged?.Invoke(wizard, new WizardSelectedPageChangeEventArgs((WizardPage)e.OldValue, (WizardPage)e.NewValue));
        }
    }
}
