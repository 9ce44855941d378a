/*
 * Dialog that fills in a PropertyFilter for one column. SetFilter must be called first: it stores
 * the filter, sets the filter type from a tag, preselects the comparison combos, and shows a
 * second value row only for "between". OK copies both value texts into the filter, and Cancel
 * marks it Unfiltered. Both call Hide rather than Close, so the caller can read the filter
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PPK;

public partial class FilterValue
{
    private PropertyFilter _cf;

    public FilterValue()
    {
        InitializeComponent();
        Value1.Focus();
        // OK stays disabled until the typed value parses as a number.
        OkButton.IsEnabled = false;
    }

    //==========================================================================================

    internal void SetFilter(ref PropertyFilter cf, string tag, string currentColumnName)
    {
        _cf = cf;
        _cf.Type = GetFilterType(tag);

        FilterInfo.Content = $"Show points where {currentColumnName} is:";
        var idx = 0;
        var secondTag = "";
        // A "between" filter is shown as "greater than" in the first combo and "less than" in the
        // second. The stored type stays Between.
        if (tag == "btn")
        {
            tag = "gt";
            secondTag = "lt";
        }

        // An empty tag leaves the first combo's selection unchanged. When matching, the scan does
        // not stop early, so the last matching item wins.
        if (tag != "")
            foreach (var i in Filter1.Items)
            {
                if (((ComboBoxItem) i).Tag.ToString() == tag)
                    Filter1.SelectedIndex = idx;
                idx += 1;
            }

        // In single-value layout, both extra rows collapse to zero height and the second box is
        // disabled.
        if (secondTag == "")
        {
            RowBetween.Height = new GridLength(0);
            RowSecondValue.Height = new GridLength(0);
            Value2.IsEnabled = false;
            Height = 140;
            return;
        }


        RowBetween.Height = new GridLength(30);
        RowSecondValue.Height = new GridLength(30);
        // Each extra row is 30 high, and the window grows from 140 to 190.
        Height = 190;
        Value2.IsEnabled = true;

        idx = 0;
        foreach (var i in Filter2.Items)
        {
            if (((ComboBoxItem) i).Tag.ToString() == secondTag)
                Filter2.SelectedIndex = idx;
            idx += 1;
        }
    }

    //==========================================================================================

    private static FilterType GetFilterType(string tag)
    {
        switch (tag)
        {
            case "eq":
                return FilterType.Equal;
            case "neq":
                return FilterType.NotEqual;
            case "gt":
                return FilterType.GreaterThan;
            case "gte":
                return FilterType.GreaterThanOrEqual;
            case "lt":
                return FilterType.LessThan;
            case "lte":
                return FilterType.LessThanOrEqual;
            case "btn":
                return FilterType.Between;
            default:
                // Any unknown tag, including an empty one, gives Unfiltered.
                return FilterType.Unfiltered;
        }
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        _cf.Value1 = Value1.Text;
        // Value2 is copied even when its row is hidden, so it may hold an empty or stale text.
        _cf.Value2 = Value2.Text;
        Hide();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Cancel discards the chosen type but leaves any earlier values in the filter.
        _cf.Type = FilterType.Unfiltered;
        Hide();
    }

    private void Value_KeyUp1(object sender, KeyEventArgs e)
    {
        // Only the box that raised the event is checked, so the OK state follows whichever box was
        // typed in last.
        if (sender is ComboBox comboBox)
            OkButton.IsEnabled = double.TryParse(comboBox.Text.Trim(), out _);
    }

    private void Value_KeyUp2(object sender, KeyEventArgs e)
    {
        if (sender is ComboBox comboBox)
            OkButton.IsEnabled = double.TryParse(comboBox.Text.Trim(), out _);
    }
}
