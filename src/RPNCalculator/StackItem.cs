/*
 * Represents one row of the stack: an Equation and a Results MathValue held as child boxes, laid
 * out side by side when they fit and stacked otherwise. One static field tracks the selected row,
 * and the Selected setter keeps it in step and raises the StackBox selection events. Memory,
 * variable, macro and number-format operations swap the Equation and/or Results children, removing
 * the old one from Child before adding the new one. They then mark the row dirty and invalidate
 * the parent so the next PrePaint lays it out again. Mouse and arrow-key handling select the row
 * and move between its two parts or to neighbouring rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using IrrationalNumber;

namespace RPNCalculator {
	public class StackItem : Box {
		public MathValue Equation {get; protected set;}
		public MathValue Results {get; protected set;}
		private const float Padding = 5.0f;

		public static void Deselect() {Deselect(false);}
		/// <summary>
		/// Only the row selection is cleared unless deselectMathbox is true, which also clears the
		/// selected math box.
		/// </summary>
		public static void Deselect(bool deselectMathbox) {
			if(_selectedItem != null)
				_selectedItem.Selected = false;
			if(deselectMathbox)
				MathBox.Deselect();
		}
		private static StackItem _selectedItem = null;
		public static StackItem GetSelected() {return _selectedItem;}
		public override bool Selected {
			get {return base.Selected;}
			set {
				// The flag and the static field must agree: a row that thinks it is selected while
				// another row is recorded is treated as a broken state.
				if(base.Selected && _selectedItem != this) throw new Exception("Unexpected selection state");
				if(base.Selected == value) return;
				Invalidate(Parent);
				base.Selected = value;
				// Clears the previously selected row first; its setter runs and briefly sets the
				// field to null before this row records itself.
				Deselect();
				_selectedItem = value ? this : null;
				// Raised after the field is updated, so handlers see the new selection.
				if(GetSelected() != null)
					(Parent as StackBox)?.RaiseStackSelected();
				else
					(Parent as StackBox)?.RaiseStackNoSelect();
			}
		}
		
		public enum SelectedSubItemTypeEnum {None, Equation, Result, Alternate}
		public SelectedSubItemTypeEnum SelectedSubItemType {
			get {
				if(!Selected) {return SelectedSubItemTypeEnum.None;}
				// The result value is the second child of the result's top child; a selected
				// alternate is reported on its own, and anything else selected in the row counts
				// as the equation.
				if((Results as MathResult)?.TopChild?.Child[1]?.Selected == true) {return SelectedSubItemTypeEnum.Result;}
				if((Results as MathResult)?.AltChild?.Selected == true) {return SelectedSubItemTypeEnum.Alternate;}
				return SelectedSubItemTypeEnum.Equation;
			}
		}
		public void SelectSubItem(SelectedSubItemTypeEnum what) {
			Selected = true;
			// A request for the alternate falls back to the result when the MathResult has no
			// alternate.
			if(what == SelectedSubItemTypeEnum.Alternate) {
				if((Results as MathResult)?.HasAlternate == true) {
					(Results as MathResult).AltChild.Selected = true;
					return;
				} else
					what = SelectedSubItemTypeEnum.Result;
			}
			if(what == SelectedSubItemTypeEnum.Result)
				(Results as MathResult).TopChild.Child[1].Selected = true;
			else
				Equation.Selected = true;
		}

		public StackItem(MathValue equation, MathValue results) {
			Equation = equation;
			Results = results;
			Child.Add(Equation);
			Child.Add(Results);
		}

		/// <summary>
		/// Does nothing if already stored; otherwise wraps the display-stripped equation in a
		/// memory-store node, rebuilds the result (Int64 values use the constructor that also takes
		/// the stack) and records this row as the stack's memory.
		/// </summary>
		public void MemoryStore(StackBox s) {
			if(Equation is MathMemoryStore) return;
			if(GetSelected() == this)
				Deselect(true);
			Child.Remove(Equation);
			Equation = new MathMemoryStore(Equation.StripDisplay(), StackBox.EquationDrawProps);
			Child.Add(Equation);
			Child.Remove(Results);
			if(Equation.Value is IIrrationalInt64) {
				Results = new MathResult((IIrrationalInt64)Equation.Value, s, StackBox.ResultsDrawProps);
			} else {
				Results = new MathResult(Equation.Value, StackBox.ResultsDrawProps);
			}
			Child.Add(Results);
			s.Memory = this;
			Dirty = true;
			Invalidate(Parent);
		}
		/// <summary>
		/// Does nothing unless the equation is a memory-store node; replaces it with its
		/// StripDisplay form and keeps Results as they are.
		/// </summary>
		public void MemoryClear() {
			if(!(Equation is MathMemoryStore)) return;
			if(GetSelected() == this)
				Deselect(true);
			Child.Remove(Equation);
			Equation = Equation.StripDisplay();
			Child.Add(Equation);
			Dirty = true;
			Invalidate(Parent);
		}

		/// <summary>
		/// Substitutes each use of the variable with a parenthesized equation of its current value,
		/// so this row stops depending on the variable; Results are left as they were.
		/// </summary>
		public void VariableClear(string id) {
			if(!(Equation.UsesVariable(id))) return;
			Child.Remove(Equation);
			MathValue variable = new MathVariable(id, StackBox.EquationDrawProps);
			Equation = Equation.CloneReplace(new List<MathValue>() {variable}, new MathParen( MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps));
			Child.Add(Equation);
			Dirty = true;
			Invalidate(Parent);
		}
		/// <summary>
		/// A row that stores this same variable is cleared instead of getting a where clause.
		/// </summary>
		public void VariableWhere(string id, StackBox s) {
			if(!(Equation.UsesVariable(id))) return;
			if((Equation as MathVariableStore)?.ID == id) {VariableClear(id); return;}
			Child.Remove(Equation);
			var oldEquation = Equation;
			Equation = Equation.StripDisplay();
			// Undoes any scale applied during layout, using the first transform element as the
			// factor for both axes.
			Equation.TransformScale(1/Equation.Transform.Elements[0], 1/Equation.Transform.Elements[0]);
			// An existing where expression gets one more constraint; otherwise a new where wraps
			// the equation and binds the variable to its current value.
			if(Equation is MathWhere) {
				MathVariable variable = new MathVariable(id, StackBox.EquationDrawProps);
				MathValue val = MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false);
				MathWhere where = Equation as MathWhere;
				Equation = where.AddConstraint(variable, val);
			} else {
				var variable = new MathVariable(id, StackBox.EquationDrawProps);
				Equation = new MathWhere(Equation, variable, MathResult.IrrationalToEquation(variable.Value, StackBox.EquationDrawProps, false), StackBox.EquationDrawProps);
			}
			Child.Add(Equation);
			// Results are rebuilt only if the equation reference changed.
			if(oldEquation != Equation) {
				Child.Remove(Results);
				Results = new MathResult(Equation.Value, s, StackBox.ResultsDrawProps);
				Child.Add(Results);
			}
			Dirty = true;
			Invalidate(Parent);
		}
		public void VariableStore(string id, StackBox s) {
			// Runs only when the value changes; VariableWhere on the stack runs before
			// UpdateVariable, so it still reads the old value.
			if(MathVariable.GetValue(id) != Equation.Value)
				s.VariableWhere(id);
			MathVariable.UpdateVariable(id, Equation.Value);
			var variable = new MathVariable(id, StackBox.EquationDrawProps);
			{
				// The equation's selection carries over to the replacement node.
				bool wasSelected = Equation.Selected;
				Child.Remove(Equation);
				Equation = new MathVariableStore(Equation.StripDisplay(), variable, StackBox.EquationDrawProps);
				Child.Add(Equation);
				Child.Remove(Results);
				Results = new MathResult(Equation.Value, s, StackBox.ResultsDrawProps);
				Child.Add(Results);
				Equation.Selected = wasSelected;
			}
			Dirty = true;
			Invalidate(Parent);
		}
		/// <summary>
		/// Returns false and changes nothing for Int64 values, factor and DMS equations, or a
		/// result already in this format; magnitude-phase equations rebuild their result through
		/// their own converters.
		/// </summary>
		public bool ChangeNumberFormat(MathResult.NumberFormat format) {
			if(Equation.Value is IIrrationalInt64) return false;
			if(Equation is MathFactor) return false;
			if(Equation is MathToDMS) return false;
			if((Results as MathResult)?.Format == format) return false;
			bool wasSelected = Results.Selected;
			Child.Remove(Results);
			if(Equation is MathToMagnitudePhase)
				Results = new MathResult(MathToMagnitudePhase.IrrationalToEquation(Equation.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
			else if(Equation is MathToMagnitudePhaseD)
				Results = new MathResult(MathToMagnitudePhaseD.IrrationalToEquation(Equation.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
			else
				Results = new MathResult(Equation.Value, StackBox.ResultsDrawProps);
			Child.Add(Results);
			Results.Selected = wasSelected;
			Dirty = true;
			Invalidate(Parent);
			return true;
		}

		/// <summary>
		/// Replaces the equation outright and rebuilds the result the same way MemoryStore does,
		/// deselecting first if this row is selected.
		/// </summary>
		public void MacroUpdate(MathValue newEquation, StackBox s) {
			if(GetSelected() == this)
				Deselect(true);
			Child.Remove(Equation);
			Equation = newEquation;
			Child.Add(Equation);
			Child.Remove(Results);
			if(Equation.Value is IIrrationalInt64) {
				Results = new MathResult((IIrrationalInt64)Equation.Value, s, StackBox.ResultsDrawProps);
			} else {
				Results = new MathResult(Equation.Value, StackBox.ResultsDrawProps);
			}
			Child.Add(Results);
			Dirty = true;
			Invalidate(Parent);
		}

		public override void PrePaint(BoxGraphics g, BoxSizeF size) {
			// Layout is kept unless the row is dirty or the width changed.
			if(!Dirty && size.Width == this.LocalWidth) return;
			Equation.PrePaint(g);
			Results.PrePaint(g);
			// Side by side needs both widths, their padding and three row paddings (left, between,
			// right); widths of 120 and 100 with padding 2 each fit a width of 300, since
			// 120+4+100+4+15 = 243.
			if(Equation.Width + Equation.Padding * 2 + Results.Width + Results.Padding * 2 + StackItem.Padding * 3 <= size.Width) {
				// Both parts share a centroid line at y, so the height is the larger extent above
				// the centroid plus the larger extent below it, each with padding.
				float y = (Max(Equation.HeightTopCentroid + Equation.Padding, Results.HeightTopCentroid + Results.Padding) + StackItem.Padding);
				float h = (Max(Equation.HeightBottomCentroid + Equation.Padding, Results.HeightBottomCentroid + Results.Padding) + StackItem.Padding);
				float height = y + h;
				LocalUpperLeft = new PointF(0.0f, 0.0f);
				LocalLowerRight = new PointF(size.Width, height);

				Equation.Translate(Equation.CentroidLeft, new PointF(LocalLeft + Equation.Padding + StackItem.Padding, y));
				Results.Translate(Results.CentroidRight, new PointF(LocalRight - Results.Padding - StackItem.Padding, y));
			}else{
				{
					// When stacked, each part wider than the row is scaled down on its own: a part
					// needing 400 in a width of 300 gets a factor of 0.75.
					float needed = Equation.Width + Equation.Padding * 2f + StackItem.Padding*2f;
					if(needed > size.Width)
						Equation.TransformScale(size.Width / needed, size.Width / needed);
				}
				{
					float needed = Results.Width + Results.Padding * 2f + StackItem.Padding*2f;
					if(needed > size.Width)
						Results.TransformScale(size.Width / needed, size.Width / needed);
				}
				float height = Equation.Height + Results.Height + Equation.Padding + Results.Padding + StackItem.Padding*3;
				LocalUpperLeft = new PointF(0.0f, 0.0f);
				LocalLowerRight = new PointF(size.Width, height);
				
				// The stacked layout puts the equation at the top left and the results at the
				// bottom right.
				Equation.Translate(Equation.UpperLeft, new PointF(LocalLeft + Equation.Padding + StackItem.Padding, LocalTop + Equation.Padding + StackItem.Padding));
				Results.Translate(Results.LowerRight, new PointF(LocalRight - Results.Padding - StackItem.Padding, LocalBottom - Results.Padding - StackItem.Padding));
			}
			Dirty = false;
		}

		public override void Paint(BoxGraphics g) {
			// Rows outside the clip area are skipped.
			if(!g.ClippingBounds().IntersectsWith(this.Bounds)) return;
			PushMatrix(g);
			if(Selected) {
				g.FillRectangle(StackBox.HighlightBrush, LocalBounds);
			}
			LocalPaintChildren(g);
			g.DrawLine(StackBox.DividerPen, LocalLeft + (LocalWidth * 0.25f), LocalTop, LocalRight - (LocalWidth * 0.25f), LocalTop);
			PopMatrix(g);
		}

		/// <summary>
		/// A miss on the children is retried with a margin of 8 density units around each math box,
		/// passing the point in that box's coordinates; the row is selected exactly when some child
		/// took the click, and the parent repaints when the math box selection changed.
		/// </summary>
		public override bool MouseClick(PointF pt) {
			var selOld = MathBox.GetSelected();
			var ret = base.MouseClick(pt);
			if(!ret) {
				var margin = 8.0f * BoxGraphics.Density;
				foreach(var curChild in Child) {
					var curChildMB = curChild as MathBox;
					if(curChildMB == null) continue;
					if(pt.X - margin > curChildMB.Right || pt.X + margin < curChildMB.Left
					|| pt.Y - margin > curChildMB.Bottom || pt.Y + margin < curChildMB.Top)
						continue;
					if(curChildMB.MouseClick(curChildMB.Transform.InvertTransformPoint(pt), margin)) {
						ret = true; break;
					}
				}
			}

			Selected = ret;
			if(selOld != MathBox.GetSelected())
				Parent.Invalidate();
			return Selected;
		}

		/// <summary>
		/// Left and right go to the equation or the results; other directions ask the parent for a
		/// neighbouring row, select it and return the same part in it. A source that is neither
		/// part throws.
		/// </summary>
		public override Box OnKeyDirection(KeyDirection dir, Box src) {
			if(dir == KeyDirection.Left)
				return Equation;
			if(dir == KeyDirection.Right)
				return Results;

			Box ret = Parent.OnKeyDirection(dir, this);
			if(ret == null)
				return null;
			ret.Selected = true;
			if(src == Equation)
				return (ret as StackItem).Equation;
			if(src == Results)
				return (ret as StackItem).Results;
			throw new Exception("Unexpected");
		}
	}
} // end namespace
