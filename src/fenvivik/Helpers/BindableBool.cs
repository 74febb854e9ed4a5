/*
 * Holds a bool that raises ValueChanged only when a write actually flips it, with Toggle and the
 * implicit conversions going through the same path.
 */
using System;

namespace fenvivik.Helpers
{
    public class BindableBool : ValueChangedObservable
    {
        private bool val;

        public BindableBool(bool value = false)
            => val = value;

        public bool Value
        {
            get => val;
            set
            {
                if (value == val)
                    return;

                val = value;
                OnValueChanged();
            }
        }

        public bool Default;

        public event EventHandler ValueChanged;

        internal void OnValueChanged()
        {
            ValueChanged?.Invoke(this, null);
        }

        /// <summary>
        /// A null instance converts to false rather than throwing.
        /// </summary>
        public static implicit operator bool(BindableBool value) => value != null && value.Value;

        public static implicit operator BindableBool(bool value) => new BindableBool(value);

        public override string ToString() => val ? @"On" : @"Off";

        /// <summary>
        /// Goes through Value, so every toggle changes the state and raises ValueChanged exactly
        /// once.
        /// </summary>
        public void Toggle()
        {
            Value = !Value;
        }

        public void UnbindAll()
        {
            ValueChanged = null;
        }

        private string description;
        public string Description
        {
            get => description;
            set => description = value;
        }
    }

}
