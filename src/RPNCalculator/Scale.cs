using System;
using System.Linq;

namespace RPNCalculator
{
    // Scale is really a value that "descends" rather than flowing up or down.
    // It changes only if more severe constraints demand a smaller size.
    public class Scale
    {
        public float Value 
        {
            get { return _value; }
            set
            {
                // Changed fires only on a real change, so mutually linked scales settle instead of
                // looping.
                if (_value != value)
                {
                    _value = value;
                    if (Changed != null)
                        Changed(_value);
                }
            }
        }

        public event Action<float> Changed;
        /// <summary>
        /// Starts at MaxValue so the first constraint always lowers it.
        /// </summary>
        private float _value = float.MaxValue;

        public Scale() { }

        public void Reset()
        {
            Value = float.MaxValue;
        }

        public void NoBiggerThan(Scale s)
        {
            s.Changed += new Action<float>(NoBiggerThan_Changed);
        }

        void NoBiggerThan_Changed(float v)
        {
            // Only ever lowers; a bound that later grows does not raise this scale until Reset.
            Value = Math.Min(Value, v);
        }
    }
}
