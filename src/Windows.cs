using System;
using System.Collections.Generic;

using Exception = System.Exception;

namespace PPK
{
    /// <summary>
    /// Describes one filter on a data property; Value1 and Value2 hold untyped operands whose use
    /// depends on Type.
    /// </summary>
    public class PropertyFilter
    {
        internal string PropertyName { get; set; }
        internal List<string> FilteredItems { get; set; }
        internal FilterType Type { get; set; }
        internal object Value1 { get; set; }
        internal object Value2 { get; set; }
    }

    public class ObservableCollectionEx<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private bool _notificationSupressed = false;
        private bool _supressNotification= false;

        public bool SupressNotification
        {
            get {return _supressNotification;}
            set
            {
                _supressNotification = value;
                // Turning suppression off sends one Reset only if a change was held back in
                // between; a Reset tells listeners to re-read the whole list instead of replaying
                // each held change.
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
            // While suppressed, every change is dropped and only recorded, so listeners see
            // nothing until suppression ends.
            if (SupressNotification)
            {
                _notificationSupressed = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }
}
