using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RPNCalculator
{
	//----------------------------------------------------------------
	// Field Processing Support Class.
	//
	// Array Container for Boxes.  
	//
	public class BoxArrayTemplate<T> : IEnumerable<T>
	{
		public virtual T this[int index]
		{
			get
			{
				// Out-of-range indices throw IndexOutOfRangeException rather than the list's own
				// exception.
				if (index >= 0 && index < _boxes.Count)
					return _boxes[index];
				else
					throw(new IndexOutOfRangeException());
			}
		}
		
		protected List<T> _boxes = new List<T>();

		protected Box _parent;

		public BoxArrayTemplate(Box parent)
		{
			_parent = parent;
		}

		public virtual void Add(T value)
		{
			_boxes.Add(value);
		}

		public virtual void Remove(T value)
		{
			_boxes.Remove(value);
		}
		
		public virtual void Clear()
		{
			_boxes.Clear();
		}
		
		// relay these capabilities to internal boxes
		public IEnumerator<T> GetEnumerator()
		{ 
			return _boxes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{ 
			return _boxes.GetEnumerator();
		}

		public virtual int Count
		{
			get
			{
				return _boxes.Count;
			}
		}
	}

	public class BoxArray : BoxArrayTemplate<Box>
	{
		public BoxArray(Box parent) : base(parent)
		{
		}
		
		public override void Add(Box value)
		{
			// Parent must be set here because transforms, Dirty and invalidation all walk Parent;
			// Remove does not clear it.
			value.Parent = _parent; // be sure to update ownership from parent
			base.Add(value);
		}
	}
	
	
	public class BoxGridArray : BoxArray
	{
		public int Rows { get; protected set; }
		
		public int Columns { get; protected set; }
		
		public BoxGridArray(Box parent, int columns, int rows) : base(parent)
		{
			Rows = rows;
			Columns = columns;
		}
		
		public override void Add(Box value)
		{
			// Capacity is Rows * Columns; 3 columns by 2 rows hold 6 boxes.
			if (Count >= Rows * Columns)
			{
				throw new IndexOutOfRangeException();
			}
			base.Add(value);
		}
		
		// Client helper routines to reference the box by a row and column.
		public Box Item(int column, int row)
		{
			// Row-major: with 3 columns, Item(1, 2) is index 7.
			return this[row * Columns + column];
		}
	}
	
	public class BoxStackArray : BoxArray
	{
		// the array container for a Stack type object.  Similar to
		// a BoxGridArray only that the object has the function of
		// a stack.  the first object in _boxes when using this type
		// of class, is the EditBox that serves as the "input buffer"
		// to the calculator.  so the index[0] is the edit box and
		// then all stack items are i + 1
		public BoxStackArray(Box parent, StackEntry editBox) : base(parent)
		{
			// Goes through the base Add, so the edit box gets its Parent and sits at _boxes[0].
			base.Add(editBox);
		}

		public override Box this[int index]
		{
			get
			{
				// Indices skip the edit box, so this[0] is _boxes[1]; enumeration does not skip
				// it, so foreach yields the edit box first.
				if (index >= 0 && index < _boxes.Count - 1)
					return _boxes[index + 1];
				else
					throw(new IndexOutOfRangeException());
			}
		}

		public StackEntry EditBox
		{
			get { return (StackEntry)_boxes[0]; }
		}

		public override void Clear()
		{
			// Relies on the edit box the constructor placed at index 0.
			_boxes.RemoveRange(1, _boxes.Count - 1); // keep the edit box
		}
		
		public void Push(Box value)
		{
			Add(value);
		}
		
		public Box Pop()
		{
			// Count excludes the edit box, so Pop and Peek return null rather than ever returning
			// or removing it.
			if (Count > 0)
			{
				var boxPop = _boxes.Last();
				_boxes.RemoveAt(_boxes.Count - 1);
				return boxPop;
			}
			return null;
		}
		
		public Box Peek
		{
			get
			{
				if (Count > 0)
				{
					return _boxes.Last();
				}
				return null;
			}
		}
		
		public override int Count
		{
			get
			{
				return _boxes.Count - 1;
			}
		}

		public override void Add(Box value)
		{
			value.Parent = _parent; // update ownership
			base.Add(value);
		}
	}
}
