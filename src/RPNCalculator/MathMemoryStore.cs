/*
 * Holds the calculator's memory and last-x actions, plus a display-only node that shows an
 * expression followed by "➝ STO". The node adds nothing to the value: cloning, substitution,
 * evaluation and StripDisplay all hand back the wrapped expression. MemoryStore clears the old
 * memory entry before marking a new one. MemoryRecall and LastX turn a stored result back into an
 * equation, then either place it in the console or push it as a new entry.
 */
using IrrationalNumber;
using System;
using System.Collections.Generic;
using System.Xml;
using static RPNCalculator.StackBox;

namespace RPNCalculator
{
  public sealed class MathMemoryStore : MathDouble
  {
    #region Base Class Methods

    /// <summary>
    /// Cloning drops the marker and returns a copy of the wrapped expression alone.
    /// </summary>
    public override MathValue Clone(DrawProps draw)
    {
      return LHS.Clone(draw);
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      return LHS.CloneReplace(oldValues, newValue, draw);
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      return input => LHS.MultiVarFunction(variableId)(input);
    }


    #endregion

    public MathMemoryStore(MathValue lhs, DrawProps draw)
      : base(lhs, new MathStringAtom("➝ STO", draw), lhs.Value, draw)
    {

    }

    public override int Priority
    {
      get
      {
        return PriorityFunction;
      }
    }

    public override MathValue StripDisplay()
    {
      return (MathValue)_lhs.InternalExplode();
    }

    public static void Deserialize(StackBox s, XmlNode x)
    {
      // Rebuilding from XML re-runs the store action on the current stack; nothing is read from x.
      MemoryStore(s);
    }

    public static StackAction MemoryStore = new StackAction(s =>
    {
      var sel = StackItem.GetSelected();
      if (sel != null)
      {
        var type = sel.SelectedSubItemType;
        // If the selected entry is already memory, nothing happens, because MemoryClear would
        // otherwise clear it before the store.
        if (sel == s.Memory)
        {
          return;
        }
        // Clearing before storing ensures only one entry is marked as memory.
        MemoryClear(s);
        sel.MemoryStore(s);

        // Restores the sub-item selection that was read before the store.
        sel.SelectSubItem(type);
      }
      else
      {
        if (!s.EnsureParameters(1))
        {
          return;
        }
        MemoryClear(s);
        s.Peek.MemoryStore(s);
      }
    });

    public static StackAction MemoryRecall = new StackAction(s =>
    {
      if (s.Memory != null)
      {
        var eq = MathResult.IrrationalToEquation(s.Memory.Results.Value, EquationDrawProps);
        // If the console does not accept the equation, it is pushed as a new entry. Integer values
        // get a MathResult built with the stack; other values get one built without it.
        if (!s.Console.TrySetText(eq))
        {
          if (eq.Value is IIrrationalInt64)
          {
            var res = new MathResult((IIrrationalInt64)eq.Value, s, ResultsDrawProps);
            s.Push(new StackItem(eq, res));
          }
          else
          {
            var res = new MathResult(eq.Value, ResultsDrawProps);
            s.Push(new StackItem(eq, res));
          }
        }
      }
      else
      {
        // When nothing is in memory, recall puts "0" in the console.
        s.Console.Text = "0";
      }
    });

    public static StackAction MemoryClear = new StackAction(s =>
    {
      if (s.Memory != null)
      {
        s.Memory.MemoryClear();
        s.Memory = null;
      }
    });

    public static StackAction LastX = new StackAction(s =>
    {
      if (s.LastX == null)
      {
        Beep();
        return;
      }
      var eq = MathAtom.EquationFromResult(s.LastX.Results, s.ModeBase);
      // A prime-factorization value is replaced by an atom holding its plain integer.
      if (eq.Value is IrrationalPrimeFactorization)
      {
        eq = new MathAtom(((IrrationalInteger)eq.Value).integer, EquationDrawProps);
      }

      // Any pending console text is pushed first, so the recalled value does not overwrite it.
      if (s.Console.Text != "")
      {
        s.PushConsole();
      }


      if (!s.Console.TrySetText(eq))
      {
        if (eq.Value is IIrrationalInt64)
        {
          var res = new MathResult((IIrrationalInt64)eq.Value, s, ResultsDrawProps);
          s.Push(new StackItem(eq, res));
        }
        else
        {
          var res = new MathResult(eq.Value, ResultsDrawProps);
          s.Push(new StackItem(eq, res));
        }
      }
    });
  }
}
