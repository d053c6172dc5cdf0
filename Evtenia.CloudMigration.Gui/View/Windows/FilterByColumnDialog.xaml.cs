/*
 * A WPF dialog that publishes a column name, the typed filter text and an exact-match flag as
 * dependency properties. Typing copies the box text into UserText and enables the exact-match
 * checkbox only while the text holds more than whitespace. Toggling the checkbox sets ExactMatch.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evtenia.CloudMigration.Gui.View.Windows
{
    public partial class FilterByColumnDialog
    {
        public static readonly DependencyProperty ColumnNameProperty = DependencyProperty.Register(nameof(ColumnName), typeof (string), typeof (FilterByColumnDialog));
        public static readonly DependencyProperty UserTextProperty = DependencyProperty.Register(nameof(UserText), typeof(string), typeof(FilterByColumnDialog));
        public static readonly DependencyProperty ExactMatchProperty = DependencyProperty.Register(nameof(ExactMatch), typeof (bool), typeof (FilterByColumnDialog));

        public FilterByColumnDialog()
        {
            InitializeComponent();

            // Starts disabled because the filter box starts empty.
            ExactMatchCheckBox.IsEnabled = false;
            FilterTextBox.TextChanged += FilterTextBoxTextChanged;
            // Checked and Unchecked each fire for one direction only, so both are needed to keep
            // ExactMatch in step.
            ExactMatchCheckBox.Checked += ExactMatchCheckBoxCheckedChanged;
            ExactMatchCheckBox.Unchecked += ExactMatchCheckBoxCheckedChanged;
        }

        public string ColumnName
        {
            get { return (string)GetValue(ColumnNameProperty); }
            set { SetValue(ColumnNameProperty, value); }
        }

        public string UserText
        {
            get { return (string)GetValue(UserTextProperty); }
            set { SetValue(UserTextProperty, value); }
        }

        public bool ExactMatch
        {
            get { return (bool)GetValue(ExactMatchProperty); }
            set { SetValue(ExactMatchProperty, value); }
        }

        private void ExactMatchCheckBoxCheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; a null state counts as false.
            ExactMatch = ExactMatchCheckBox.IsChecked ?? false;
        }

        void FilterTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UserText = FilterTextBox.Text;
            // Whitespace such as "   " trims to empty and disables the box, while " a " enables
            // it. Disabling leaves IsChecked and ExactMatch as they were.
            ExactMatchCheckBox.IsEnabled = !string.IsNullOrEmpty(UserText.Trim());
            // Leaves the routed event unhandled so it keeps bubbling to ancestors.
            e.Handled = false;
        }
    }
}
