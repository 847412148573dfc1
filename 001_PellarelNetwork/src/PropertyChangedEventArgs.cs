/*
 * Event data holding a property's previous and new value, typed by T.
 */
using System;
namespace Pellarel.Network {
    public class PropertyChangedEventArgs<T> : EventArgs {
        public T OldValue { get; private set; } = default(T);
        public T NewValue { get; private set; } = default(T);
        /// <summary>
        /// The new value comes first, opposite to the order of the properties.
        /// </summary>
        public PropertyChangedEventArgs(T newValue, T oldValue) {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
