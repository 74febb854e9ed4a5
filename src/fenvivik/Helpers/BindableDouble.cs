/*
 * Holds a double clamped to MinLimit and MaxLimit that raises ValueChanged only when the stored
 * number changes. BindableInt reuses that same storage, clamping and event while exposing whole
 * numbers, so both views share limits and listeners.
 */
using System;

namespace fenvivik.Helpers
{
    public class BindableDouble : ValueChangedObservable
    {
        private double val;
            
        /// <summary>
        /// The constructor writes the field directly, so the initial value is neither clamped nor
        /// announced.
        /// </summary>
        public BindableDouble(double value = 0)
            => val = value;

        internal double MinLimit = double.MinValue;
        internal double MaxLimit = double.MaxValue;

        public virtual double Value
        {
            get => val;
            set
            {
                // A write outside the range is pulled to the nearest limit: with MaxLimit 10, a
                // write of 15 stores 10, and a later write of 20 clamps to 10 again and raises
                // nothing.
                var feasibleValue = value;

                if (feasibleValue > MaxLimit)
                    feasibleValue = MaxLimit;
                else if (feasibleValue < MinLimit)
                    feasibleValue = MinLimit;

                if (feasibleValue == val)
                    return;
                
                val = feasibleValue;

                ValueChanged?.Invoke(this, null);
            }
        }

        public double Default;

        public event EventHandler ValueChanged;

        public static implicit operator double(BindableDouble value) => value?.Value ?? 0;

        public static implicit operator BindableDouble(double value) => new BindableDouble(value);

        public override string ToString() => val.ToString(@"0.###", GameBase.nativeCultureInfo);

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

        public bool IsDefault => val == Default;
    }

    public class BindableInt : BindableDouble
    {
        public BindableInt(int value = 0) : base(value)
        {
        }

        public new int Value
        {
            // A stored non-integer, such as 2.7 set through the base class, reads here as 2
            // because the cast truncates.
            get => (int)base.Value;
            set => base.Value = value;
        }

        public new int Default {
            get => (int)base.Default;
            set => base.Default = value;
        }

        public static implicit operator int(BindableInt value) => value.Value;

        public static implicit operator BindableInt(int value) => new BindableInt(value);

        public override string ToString() => Value.ToString(GameBase.nativeCultureInfo);

        internal void ResetToDefault()
        {
            Value = Default;
        }
    }
}
