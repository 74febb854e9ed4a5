/*
 * Wraps a comparable value so that listeners hear about changes through ValueChanged. Value skips
 * writes that compare equal, while RawValue always stores and notifies. ObjectValue lets untyped
 * callers read and write it, and Default with ResetToDefault restores a baseline.
 */
using System;

namespace fenvivik.Helpers
{
    public class Bindable<T> : HasObjectValue, ValueChangedObservable where T : IComparable
    {

        T val;

        public bool IsDefault => Equals(val, Default);

        public Bindable()
        {
        }

        public Bindable(T value)
        {
            Value = value;
        }

        public event EventHandler ValueChanged;

        public virtual T Value
        {
            get => val;
            set
            {
                // When the current value is null, the conditional call yields null rather than 0,
                // so the new value is always stored and announced.
                if (val?.CompareTo(value) == 0)
                    return;

                val = value;
                OnValueChanged();
            }
        }

        public T Default;

        /// <summary>
        /// Sets the value and raises the change even when it compares equal.
        /// </summary>
        public T RawValue
        {
            get => val;
            set
            {
                val = value;
                OnValueChanged();
            }
        }

        public static implicit operator T(Bindable<T> value) => value.Value;

        /// <summary>
        /// Each conversion builds a new instance, so handlers attached to an existing one are not
        /// carried over.
        /// </summary>
        public static implicit operator Bindable<T>(T value) => new Bindable<T>(value);

        public object ObjectValue
        {
            get => Value;
            set
            {
                try
                {
                    // Every exception is swallowed here, so a value that cannot be cast to T
                    // leaves Value unchanged and raises nothing.
                    Value = (T)value;
                }
                catch
                {
                }
            }
        }

        internal void OnValueChanged()
        {
            ValueChanged?.Invoke(this, null);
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

        public override string ToString() => val.ToString();

        internal void ResetToDefault()
        {
            Value = Default;
        }
    }
}
