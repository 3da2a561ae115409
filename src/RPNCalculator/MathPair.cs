/*
 * Shows two values as a comma-separated pair through MathTriple, with cloning that copies both
 * sides and keeps a fixed value.
 */
using System;
using System.Collections.Generic;
using IrrationalNumber;

namespace RPNCalculator
{
	/*
	 * Represents a point or solution set.
	 */
	public class MathPair : MathTriple
	{
		// lhs is the X value, rhs is the Y value.
		public MathPair(MathValue lhs, MathValue rhs, Irrational value, DrawProps draw)
			: base(lhs, new MathStringAtom(", ", draw), rhs, value, draw)
		{ }

		public override MathValue Clone(DrawProps draw)
		{
			return new MathPair(LHS.Clone(draw), RHS.Clone(draw), Value, draw);
		}

		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			return new MathPair(LHS.CloneReplace(oldValues, newValue, draw),
				RHS.CloneReplace(oldValues, newValue, draw), Value, draw);
		}

		/// <summary>
		/// Returns the stored Value and ignores the inputs, even if a side holds variables.
		/// </summary>
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			return input => Value;
		}

		public override MathBoxArray Explode()
		{
			MathBoxArray results = new MathBoxArray(this);
			MathBox exploded = _lhs.InternalExplode();
			if (exploded != null)
			{
				// Dividing by the x scale in Transform.Elements[0] undoes each side's scale, e.g.
				// a side drawn at 0.5 is scaled by 2; both axes use that one factor.
				exploded.TransformScale(1.0f / exploded.Transform.Elements[0], 1.0f / exploded.Transform.Elements[0]);
				results.Add(exploded);
			}
			exploded = _rhs.InternalExplode();
			if (exploded != null)
			{
				exploded.TransformScale(1.0f / exploded.Transform.Elements[0], 1.0f / exploded.Transform.Elements[0]);
				results.Add(exploded);
			}
			return results;
		}

		public override int Priority => PriorityNone;
	}
}
