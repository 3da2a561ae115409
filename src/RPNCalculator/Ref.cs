/*
 * Wraps a getter and setter pair as a single value; the setter runs and Changed is raised only
 * when the new value compares unequal to the current one.
 */
using System;
namespace RPNCalculator
{
    public sealed class Ref<T> where T : IComparable
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        public Ref(Func<T> getter, Action<T> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }
        public event EventHandler Changed;

        public T Value
        {
            get { return getter(); }
            set
            {
                if (value.CompareTo(getter()) != 0)
                {
                    setter(value);
                    Changed?.Invoke(this, new EventArgs());
                }
            }
        }
    }
}
