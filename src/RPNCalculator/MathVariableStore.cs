/*
 * Records storing a stack value into a variable, shown as the value, an arrow and the variable.
 * Cloning, evaluation and display stripping all pass through to the stored expression.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace RPNCalculator
{
	public class MathVariableStore : MathTriple
	{
		/// <summary>
		/// Requires a MathVariable operand, pops it, and stores the item left on top into that
		/// variable's ID.
		/// </summary>
		public static StackBox.StackAction Action = s =>
		{
			// Get one variable.
			if (!s.EnsureParameters(x => x is MathVariable, y => true))
				return;
			MathVariable v = s.Pop().Equation.StripDisplay() as MathVariable;
			s.Peek.VariableStore(v.ID, s);
		};

		private static Dictionary<String, StackItem> _itemMap = new Dictionary<string, StackItem>();
		/// <summary>
		/// Value is fixed from lhs when the node is built, and ID comes from the target variable.
		/// </summary>
		public MathVariableStore(MathValue lhs, MathVariable variable, DrawProps draw)
			: base(lhs, new MathStringAtom(@"➝", draw), variable, lhs.Value, draw)
		{
			ID = variable.ID;
		}

		public override int Priority => PriorityFunction;

		public override MathValue StripDisplay()
		{
			return (MathValue)_lhs.InternalExplode();
		}

		public override MathValue Clone(DrawProps draw)
		{
			return LHS.Clone(draw);
		}

		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return LHS.CloneReplace(oldValues, newValue, draw);
		}

		public override Func<IrrationalNumber.Irrational[], IrrationalNumber.Irrational> MultiVarFunction(string[] variableId)
		{
			return input => LHS.MultiVarFunction(variableId)(input);
		}

		/// <summary>
		/// The target ID also counts as used, so StripVariables replaces a stored expression with
		/// its value.
		/// </summary>
		public override bool UsesVariable(string id)
		{
			if (ID == id)
				return true;
			return base.UsesVariable(id);
		}

		public string ID { get; protected set; }

		public static StackBox.StackAction ActionMaker(String id)
		{
			return s =>
			{
				// A selected item takes precedence over the stack top; only the stack path
				// requires an item to be present.
				StackItem selected = StackItem.GetSelected();
				if (selected != null)
					selected.VariableStore(id, s);
				else
				{
					if (!s.EnsureParameters(1))
						return;
					s.Peek.VariableStore(id, s);
				}
			};
		}

		public static Action ActionMaker(String id, StackBox s)
		{
			return () =>
			{
				ActionMaker(id).Invoke(s);
			};
		}

		/// <summary>
		/// Writes the ID, then nests the serialization of the first exploded box if it is a
		/// MathValue.
		/// </summary>
		public override void Serialize(XmlWriter x)
		{
			x.WriteStartElement(GetType().FullName);
			x.WriteAttributeString("ID", ID);
			(Explode()[0] as MathValue)?.Serialize(x);
			x.WriteEndElement();
		}

		/// <summary>
		/// Reads only the ID and reruns ActionMaker, which stores the selected item or the current
		/// stack top into it.
		/// </summary>
		public static void Deserialize(StackBox s, XmlNode x)
		{
			string id = x.Attributes?.GetNamedItem("ID")?.Value;
			ActionMaker(id).Invoke(s);
		}
	}
}
