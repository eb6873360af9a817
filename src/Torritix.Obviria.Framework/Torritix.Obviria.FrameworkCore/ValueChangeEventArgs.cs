using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// A value changing (or changed) to <see cref="Next"/>.
    /// </summary>
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public ValueChangeEventArgs(T next)
        {
            Next = next;
        }

        /// <summary>The value after.</summary>
        public T Next { get; }
    }

    /// <summary>
    /// Handles a value change.
    /// </summary>
    public delegate void ValueChangeEventHandler<T>(object sender, ValueChangeEventArgs<T> e);

    /// <summary>
    /// Changes a field and reports the change.
    /// </summary>
    public static class ChangeEvent
    {
        /// <summary>
        /// Sets the field to the value; when it differs, calls changing before and changed after the change.
        /// completed is then called with whether the value changed.
        /// </summary>
        public static bool Report<T>(ref T field, T value, Action<ValueChangeEventArgs<T>> changing, Action<ValueChangeEventArgs<T>> changed, Action<bool> completed = null)
        {
            var previous = field;
            bool isChange = !EqualityComparer<T>.Default.Equals(previous, value);
            if (isChange)
            {
                var args = new ValueChangeEventArgs<T>(value);
                changing?.Invoke(args);
                field = value;
                changed?.Invoke(args);
            }

            completed?.Invoke(isChange);
            return isChange;
        }
    }
}
