/*
 * Represents a call to a user-defined function, drawn as a name followed by an argument list. It
 * keeps the computed value together with the expression it came from (OriginalFunction). The
 * constructors wrap the arguments in a parenthesised vector, or use the literal "()" when there
 * are none, and keep that vector in _parameters for cloning, variable lookup, exploding and
 * serialization. SupportsMacros lets CloneReplace substitute into the original expression.
 * SupportsSolver lets MultiVarFunction evaluate that expression instead of returning the stored
 * value. Serialize and DeserializeBlock must agree on the order of child elements: the value, then
 * the original computation, then the arguments.
 */
using IrrationalNumber;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using static RPNCalculator.StackBox;

namespace RPNCalculator
{
  public class MathCustomFunction : MathDouble
  {
    #region Base Class Methods

    /// <summary>
    /// This is null when the call has no arguments, because RHS is then a string atom rather than a
    /// paren. Every use guards it with null-conditional access.
    /// </summary>
    private MathVec _parameters;
    public override MathValue Clone(DrawProps draw)
    {
      MathValue[] newParameters = _parameters?.Child?.Where(child => child is MathValue)?.Select(child => (child as MathValue)?.Clone(draw))?.ToArray();
      var paramarr = newParameters ?? new MathBox[0];
      var funName = (LHS as MathConstant)?.Label;
      var funSup = (LHS as MathConstant)?.Superscript;
      var funSub = (LHS as MathConstant)?.Subscript;
      // The name, superscript and subscript come from the constant on the left. The two flags are
      // copied explicitly because the constructors leave them false.
      return new MathCustomFunction(funName, funSup, funSub, paramarr, Value, OriginalFunction.Clone(), ID, draw)
      {
        SupportsMacros = SupportsMacros,
        SupportsSolver = SupportsSolver
      };
    }

    public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
    {
      if (!SupportsMacros)
      {
        // Without macro support a plain Clone is returned, so no substitution happens in this node
        // or anywhere below it.
        return Clone();
      }
      var newCustFunction = OriginalFunction.CloneReplace(oldValues, newValue, draw);
      MathValue[] newParameters = _parameters?.Child?.Where(child => child is MathValue)?.Select(child => (child as MathValue)?.CloneReplace(oldValues, newValue, draw))?.ToArray();
      var paramarr = newParameters ?? new MathBox[0];
      var funName = (LHS as MathConstant)?.Label;
      var funSup = (LHS as MathConstant)?.Superscript;
      var funSub = (LHS as MathConstant)?.Subscript;
      // The stored value comes from the substituted expression, so the displayed result follows
      // the replacement.
      return new MathCustomFunction(funName, funSup, funSub, paramarr, newCustFunction.Value, newCustFunction, ID, draw)
      {
        SupportsMacros = SupportsMacros, SupportsSolver = SupportsSolver
      };
    }

    public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
    {
      if (!SupportsSolver || OriginalFunction == null)
      {
        // The stored value is returned as a constant, so the solver sees this call as independent
        // of every variable.
        return x => Value;
      }
      return OriginalFunction.MultiVarFunction(variableId);
    }

    public bool SupportsMacros { get; set; }
    public bool SupportsSolver { get; set; }

    public override int Priority
    {
      get
      {
        return PriorityFunction;
      }
    }

    public override bool UsesFunctions()
    {
      if (SupportsSolver)
      {
        // If there is no original expression, the call is still reported as using functions.
        return OriginalFunction?.UsesFunctions() ?? true;
      }
      return true;
    }

    public override bool UsesVariable(string id)
    {
      // A variable counts as used if it appears in the arguments or in the original expression.
      return (_parameters?.UsesVariable(id) ?? false) || OriginalFunction?.UsesVariable(id)== true;
    }

    public override bool UsesVariable(string[] id)
    {
      return (_parameters?.UsesVariable(id) ?? false) || OriginalFunction?.UsesVariable(id) == true;
    }

    #endregion

    public MathValue OriginalFunction { get; private set; }

    public MathCustomFunction(string name, MathBox[] values, Irrational value, MathValue original, string id, DrawProps draw)
      : base(new MathConstant(name, "", "", "", Irrational.Zero, draw),
             (values.Count() > 0) ? ((MathValue)new MathParen(new MathVec(values, Irrational.Zero, draw), draw))
                                  : ((MathValue)new MathStringAtom("()", draw)), value, draw)
    {
      ID = id;
      // When there are no arguments, RHS is the "()" atom, the cast fails, and _parameters stays
      // null.
      _parameters = ((RHS as MathParen)?.Child[0] as MathVec);
      OriginalFunction = original;
    }
    public MathCustomFunction(string name, string superscript, string subscript, MathBox[] values, Irrational value, MathValue original, string id, DrawProps draw)
      : base(new MathConstant(name, superscript, subscript, "", Irrational.Zero, draw),
          (values.Count() > 0) ? ((MathValue)new MathParen(new MathVec(values, Irrational.Zero, draw), draw))
                                  : ((MathValue)new MathStringAtom("()", draw)), value, draw)
    {
      ID = id;
      _parameters = ((RHS as MathParen)?.Child[0] as MathVec);
      OriginalFunction = original;
    }

    public string ID { get; protected set; }

    public override MathBoxArray Explode()
    {
      return _parameters?.Explode();
    }


    public override void Serialize(XmlWriter x)
    {
      x.WriteStartElement(GetType().FullName);

      x.WriteAttributeString("label", (LHS as MathConstant)?.Label);
      if ((LHS as MathConstant)?.Superscript != null)
      {
        x.WriteAttributeString("superscript", (LHS as MathConstant)?.Superscript);
      }
      if ((LHS as MathConstant)?.Subscript != null)
      {
        x.WriteAttributeString("subscript", (LHS as MathConstant)?.Subscript);
      }
      x.WriteAttributeString("supportsMacros", SupportsMacros.ToString());
      x.WriteAttributeString("supportsSolver", SupportsSolver.ToString());
      x.WriteAttributeString("id", ID);

      x.WriteStartElement("FunctionValue");
      SerializeIrrational(Value, x, true);
      x.WriteEndElement();

      x.WriteStartElement("OriginalComputation");
      OriginalFunction.Serialize(x);
      x.WriteEndElement();

      // The arguments are written after the two fixed child elements. DeserializeBlock therefore
      // reads them starting at child index 2.
      foreach (var child in _parameters?.Child?.Where(child => child is MathValue)?.Select(child => (child as MathValue))?.ToArray()
                          ?? new MathValue[0])
      {
        child.Serialize(x);
      }

      x.WriteEndElement();
    }

    /// <summary>
    /// This function will create a simple block from a serialized block
    /// </summary>
    public static new void DeserializeBlock(StackBox s, XmlNode x)
    {
      var functionName = x.Attributes?.GetNamedItem("label")?.Value;

      var functionNameSup = x.Attributes?.GetNamedItem("superscript")?.Value;
      var functionNameSub = x.Attributes?.GetNamedItem("subscript")?.Value;

      // Serialize writes the flags with bool.ToString, so comparing against bool.TrueString
      // restores them. A missing attribute yields false.
      bool supportsMacros = x.Attributes?.GetNamedItem("supportsMacros")?.Value == bool.TrueString;
      bool supportsSolver = x.Attributes?.GetNamedItem("supportsSolver")?.Value == bool.TrueString;
      string id = x.Attributes?.GetNamedItem("id")?.Value;

      List<MathValue> parameters = new List<MathValue>();

      // Child 0 is FunctionValue and child 1 is OriginalComputation. Each argument is deserialized
      // onto the stack and popped straight back off, so it never stays on the stack.
      for (int i = 2; i < x.ChildNodes.Count; i++)
      {
        MathValue.Deserialize(x.ChildNodes[i], s);
        parameters.Add(s.Pop(false).Equation);
      }

      // The original computation is the first child of its wrapper element. It is pushed and
      // popped in the same way as the arguments.
      MathValue.Deserialize(x.ChildNodes[1].FirstChild, s);
      MathValue origFun = s.Pop(false).Equation;
      var val = MathValue.DeserializeIrrational(x.ChildNodes[0], false);

      var custFunc = new MathCustomFunction(functionName, functionNameSup, functionNameSub, parameters.ToArray(), 
        val, origFun, id, EquationDrawProps)
      {
        SupportsMacros = supportsMacros,
        SupportsSolver = supportsSolver
      };
      // The node is pushed together with a result built from the stored value, just like a freshly
      // computed entry.
      var result = new MathResult(val, s, ResultsDrawProps);
      s.Push(new StackItem(custFunc, result));
    }
  }
}
