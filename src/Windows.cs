/*
 * Defines a numeric filter that tests one property of a GpsPointInformation, found by reflection,
 * and an observable collection that swallows change events while a flag is set and raises one
 * Reset when the flag is cleared.
 */
using System;
using System.Collections.Generic;

using Exception = System.Exception;

namespace PPK
{
    public class PropertyFilter
    {
        internal string PropertyName { get; set; }
        internal List<string> FilteredItems { get; set; }
        internal FilterType Type { get; set; }
        internal object Value1 { get; set; }
        internal object Value2 { get; set; }

        /// <summary>
        /// Whether the point's PropertyName value passes; Between excludes both bounds, as the
        /// dialog shows it, and a value that is not a number fails.
        /// </summary>
        internal bool Passes(GpsPointInformation point)
        {
            if (Type == FilterType.Unfiltered) return true;
            // An unknown PropertyName gives null, which converts to an empty string and so fails
            // the parse below.
            var value = typeof(GpsPointInformation).GetProperty(PropertyName)?.GetValue(point);
            if (!double.TryParse(Convert.ToString(value), out var v) ||
                !double.TryParse(Convert.ToString(Value1), out var first))
                return false;
            // An unparsable Value2 leaves second at 0, and only the default branch reads it. With
            // Value1 10 and Value2 20, a value of 15 passes and 20 fails.
            double.TryParse(Convert.ToString(Value2), out var second);
            switch (Type)
            {
                case FilterType.Equal:
                    return v == first;
                case FilterType.NotEqual:
                    return v != first;
                case FilterType.GreaterThan:
                    return v > first;
                case FilterType.GreaterThanOrEqual:
                    return v >= first;
                case FilterType.LessThan:
                    return v < first;
                case FilterType.LessThanOrEqual:
                    return v <= first;
                // Between and any type not listed above land here.
                default:
                    return v > first && v < second;
            }
        }
    }

    public class ObservableCollectionEx<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        /// <summary>
        /// Marks that a change arrived while suppressed, so clearing the flag knows whether a Reset
        /// is owed.
        /// </summary>
        private bool _notificationSupressed = false;
        private bool _supressNotification= false;

        public bool SupressNotification
        {
            get {return _supressNotification;}
            set
            {
                _supressNotification = value;
                // Clearing the flag with no swallowed change raises nothing.
                if (!_supressNotification && _notificationSupressed)
                {
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    _notificationSupressed = false;
                }
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (SupressNotification)
            {
                // The event is dropped, not queued; listeners must rebuild from the later Reset.
                _notificationSupressed = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }
}
