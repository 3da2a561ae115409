/*
 * Base for single-term numbers: it indexes as a one-element list holding only itself.
 */
using System;

namespace IrrationalNumber {
	[Serializable]
	public abstract class IrrationalTerm: Irrational, IIrrationalTerm {
		public IIrrationalTerm this[Int32 index] {
			get {
				if (index == 0) return this;
				throw new IndexOutOfRangeException();
			}
		}
		public Int32 Count { get { return 1; } }
	}
}
