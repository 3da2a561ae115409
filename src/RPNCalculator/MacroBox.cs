/*
 * Edits a copy of one equation from the calculator stack by letting the user step through its leaf
 * numbers and variables, type a new value into a console, and rebuild the equation with that value
 * substituted everywhere it is linked. Initialize flattens the tree into _allAtoms;
 * _matchingAtomIndices and _disabledIndices are lists kept in step with it by index, and every
 * later step (navigation, highlighting, Split, Freeze, ApplyConsole) depends on those three
 * staying aligned. The static MacroAction delegates are the user commands. ShowMacro, ShowEdit or
 * CreateMacro must run first to fill the equation and atom lists. MacroOK, EditOK or Cancel leave
 * the mode and null the equation and result, which makes PrePaint and Paint draw nothing. PrePaint
 * lays out the console, result and equation, and Paint draws them with highlights.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RPNCalculator
{
    /// <summary>
    /// A Box holding three children in this order: the console, the equation being edited, and its
    /// result display.
    /// </summary>
    public class MacroBox : Box
    {
        /// <summary>
        /// The calculator stack this box pushes to, reads memory from, and reports variable edits
        /// to; it is set once in the constructor.
        /// </summary>
        public StackBox Stack { get; protected set; }
        /// <summary>
        /// Mode fields are set by EnableButtons from the selected atom's type and read by
        /// ApplyConsole and the digit actions. While _modeScientific is true, ModeBits and ModeBase
        /// ignore _modeBits and _modeBase and report 64 and 10.
        /// </summary>
        private bool _modeScientific = true;
        private int _modeBits = 32;
        private int _modeBase = 10;

        /// <summary>
        /// Layout scales used by PrePaint. maxResultScale caps the result at its natural size.
        /// bigEquationScale and smallEquationScale are the two zoom levels. smallEquationScale is
        /// also the threshold Zoom uses to pick the first zoom step.
        /// </summary>
        private const float maxResultScale = 1f;
        private const float bigEquationScale = 1f;
        private const float smallEquationScale = 0.75f;

        /// <summary>
        /// The stack item that was selected when editing began, and which of its parts was
        /// selected. Every exit action restores that part, and EditOK writes the edited equation
        /// back into the item.
        /// </summary>
        private StackItem _itemBeingEdited;
        private StackItem.SelectedSubItemTypeEnum _whatWasSelected;

        /// <summary>
        /// Macro mode starts off; the console keeps a reference to this box so it can ask it for
        /// mode and selection.
        /// </summary>
        public MacroBox(StackBox s)
        {
            MacroMode = false;
            Console = new MacroEntry(this);
            Stack = s;
            Dirty = false;
        }

        public MacroEntry Console { get; protected set; }
        /// <summary>
        /// True when the edited equation has changed and has not been pushed yet. ApplyConsole and
        /// the CreateMacro path set it; Initialize(bool) and MacroPush clear it. MacroOK pushes
        /// only while it is true.
        /// </summary>
        public bool NeedsPush { get; protected set; }

        private MathValue _equation;
        /// <summary>
        /// The working copy of the equation; null outside macro mode because every exit action
        /// clears it.
        /// </summary>
        public MathValue Equation
        {
            get { return _equation; }
        }

        private MathValue _result;
        /// <summary>
        /// The result display built from Equation's value; it is rebuilt each time
        /// Initialize(MathValue) runs.
        /// </summary>
        public MathValue Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Mode events are raised by EnableButtons for the selected atom. Enter and Exit are raised
        /// when macro mode changes. The Split pair comes from EnableButtons and the Zoom pair from
        /// PrePaint. Each event is raised only if it has subscribers.
        /// </summary>
        public event Action MacroScientific;
        public event Action MacroInteger;
        public event Action MacroHex;
        public event Action MacroDec;
        public event Action MacroBin;
        public event Action MacroBool;
        public event Action MacroByte;
        public event Action MacroWord;
        public event Action MacroDword;
        public event Action MacroQword;
        public event Action EnterMacroMode;
        public event Action ExitMacroMode;
        public event Action SplitAvailable;
        public event Action SplitUnavailable;
        public event Action ZoomAvailable;
        public event Action ZoomUnavailable;

        /// <summary>
        /// The editing actions return at once while this is false. ShowMacro and ShowEdit return at
        /// once while it is true, so neither can restart a session that is already open.
        /// </summary>
        public bool MacroMode { get; private set; }

        /// <summary>
        /// All leaf atoms and variables of the equation, in FindAtoms order. An atom's position
        /// here is the index used by the other two lists.
        /// </summary>
        private List<MathValue> _allAtoms;
        /// <summary>
        /// For each atom index, the indices that change together with it. The list always starts
        /// with the index itself, and ApplyConsole replaces all of them at once.
        /// </summary>
        private List<List<int>> _matchingAtomIndices;
        /// <summary>
        /// Atom indices that navigation skips and that are painted with the disabled brush.
        /// FindAtoms and Initialize(bool) can both add the same index, and duplicates are removed
        /// only in Initialize(bool).
        /// </summary>
        private List<int> _disabledIndices;

        /// <summary>
        /// Finds an atom's position by comparing with == against each entry in turn. It returns -1
        /// for anything not in the list, including null, and callers treat -1 as "nothing to do".
        /// </summary>
        private int GetIndex(MathValue item)
        {
            for (int i = 0; i < _allAtoms.Count; i++)
            {
                if (item == _allAtoms[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Turns the selected atom's matching index list into the atoms themselves, with the atom
        /// first. ApplyConsole passes this list to CloneReplace so that every linked occurrence
        /// gets the new value. It returns null for an atom that is not in _allAtoms.
        /// </summary>
        private List<MathValue> GetMatchingAtoms(MathValue item)
        {
            int index = GetIndex(item);
            if (index < 0)
                return null;
            List<MathValue> ret = new List<MathValue>();
            for (int i = 0; i < _matchingAtomIndices[index].Count; i++)
                ret.Add(_allAtoms[_matchingAtomIndices[index][i]]);
            return ret;
        }

        /// <summary>
        /// Starts a session from the selected stack item. macroMode true links equal values and
        /// same-named variables into groups; false gives every atom a group of its own. It fails
        /// when nothing is selected, when Initialize(MathValue) fails, or when every atom would be
        /// disabled.
        /// </summary>
        public bool Initialize(bool macroMode)
        {
            if (StackItem.GetSelected() == null)
                return false;
            var orig = StackItem.GetSelected().Equation;
            // The clone uses the editor's draw props. Each wrapper type that the original has is
            // put back around the clone as a new instance of the same type, so the type tests in
            // Initialize(MathValue) and MacroPush still choose the DMS or magnitude/phase result
            // format.
            MathValue eq = orig.Clone(EquationDrawProps);
            if (orig is MathFactor)
                eq = new MathFactor(eq, EquationDrawProps);
            if (orig is MathToDMS)
                eq = new MathToDMS(eq, EquationDrawProps);
            if (orig is MathToMagnitudePhase)
                eq = new MathToMagnitudePhase(eq, EquationDrawProps);
            if (orig is MathToMagnitudePhaseD)
                eq = new MathToMagnitudePhaseD(eq, EquationDrawProps);
            // Clearing the list makes Initialize(MathValue) create a fresh one before FindAtoms
            // adds the disabled body atoms of custom functions.
            _disabledIndices = null;
            bool ret = Initialize(eq);
            if (ret == false)
                return false;
            _matchingAtomIndices = new List<List<int>>();
            // When the equation contains any variable, every non-variable atom is disabled, so
            // only the variables can be stepped to and edited.
            if (_allAtoms.Any(x => x is MathVariable))
            {
                for (int index = 0; index < _allAtoms.Count; index++)
                    if (!(_allAtoms[index] is MathVariable))
                        _disabledIndices.Add(index);
            }
            // Each group starts with its own index. Only in macro mode are other indices added to
            // it.
            for (int index = 0; index < _allAtoms.Count; index++)
            {
                _matchingAtomIndices.Add(new List<int>());
                _matchingAtomIndices.Last().Add(index);
                if (macroMode)
                    for (int otherIndex = 0; otherIndex < _allAtoms.Count; otherIndex++)
                    {
                        // When either atom is a variable, they match only when both IDs are equal.
                        // The ID of a non-variable reads as null, so a variable never joins a
                        // plain number's group, and the following continue skips the value test.
                        if ((index != otherIndex) && ((_allAtoms[index] is MathVariable) || (_allAtoms[otherIndex] is MathVariable)))
                        {
                            if ((_allAtoms[index] as MathVariable)?.ID != (_allAtoms[otherIndex] as MathVariable)?.ID)
                                continue;
                            _matchingAtomIndices.Last().Add(otherIndex);
                            continue;
                        }
                        // Plain atoms match when their values are equal or when one is the
                        // negation of the other. For atoms 3, 5, 3, -3 the group of index 0
                        // becomes {0, 2, 3}, and editing any of them rewrites all three.
                        if ((index != otherIndex) && (_allAtoms[index].Value == _allAtoms[otherIndex].Value))
                            _matchingAtomIndices.Last().Add(otherIndex);
                        else if ((index != otherIndex) && (_allAtoms[index].Value.Negate() == _allAtoms[otherIndex].Value))
                            _matchingAtomIndices.Last().Add(otherIndex);
                    }
            }
            // Duplicates are removed so that the comparison that follows counts distinct disabled
            // atoms. If none is left enabled there is nothing to select, and ShowMacro or ShowEdit
            // beeps.
            _disabledIndices = _disabledIndices.Distinct().ToList();
            if (_allAtoms.Count <= _disabledIndices.Count)
                return false;
            // NextAtom starts after the current selection. When the selection is not one of the
            // atoms, GetIndex returns -1, so the search starts at index 0, the first atom found.
            NextAtom().Selected = true;
            Console.SetText(MathBox.GetSelected() as MathValue);
            // A new session begins unchanged, so there is nothing to push yet.
            NeedsPush = false;
            return ret;
        }

        /// <summary>
        /// Shared draw settings for the equation, the result and the console. Initialize(MathValue)
        /// refuses to start until all three are set.
        /// </summary>
        public static DrawProps EquationDrawProps { get; set; }
        public static DrawProps ResultsDrawProps { get; set; }
        public static DrawProps ConsoleDrawProps { get; set; }

        /// <summary>
        /// Brushes and pens shared by every instance. PaintMacroHighlight uses the highlight
        /// brushes and Paint uses ConsoleDrawProps for the background.
        /// </summary>
        public static BoxBrush ActiveHighlightBrush { get; set; }
        public static BoxPen ActiveHighlightPen { get; set; }
        public static BoxBrush MatchingHighlightBrush { get; set; }
        public static BoxBrush EnabledHighlightBrush { get; set; }
        public static BoxBrush DisabledHighlightBrush { get; set; }
        public static BoxBrush ScrollBarBrush { get; set; }
        public static BoxPen DividerPen { get; set; }


        /// <summary>
        /// Installs the given equation as is, without cloning it, builds its result display, and
        /// collects its atoms. ApplyConsole calls this with each rebuilt equation and keeps the
        /// existing matching and disabled lists, reusing them by index. It returns false if the
        /// draw props are missing or the tree has no atoms. In the second case _equation and
        /// _result have already been replaced.
        /// </summary>
        public bool Initialize(MathValue equation)
        {
            if ((EquationDrawProps == null) || (ResultsDrawProps == null) || (ConsoleDrawProps == null))
                return false;
            if (_disabledIndices == null)
                _disabledIndices = new List<int>();
            _equation = equation;
            // The result type follows the value and the wrapper. Integer values get the
            // stack-aware result. DMS and the two magnitude/phase wrappers convert the value into
            // their own display. Anything else shows the plain value.
            if (_equation.Value is IrrationalNumber.IIrrationalInt64)
                _result = new MathResult(_equation.Value as IrrationalNumber.IIrrationalInt64, Stack, ResultsDrawProps);
            else if (_equation is MathToDMS)
                _result = new MathResult(new MathDMS(_equation.Value, ResultsDrawProps), ResultsDrawProps);
            else if (_equation is MathToMagnitudePhase)
                _result = new MathResult(MathToMagnitudePhase.IrrationalToEquation(_equation.Value, ResultsDrawProps), ResultsDrawProps);
            else if (_equation is MathToMagnitudePhaseD)
                _result = new MathResult(MathToMagnitudePhaseD.IrrationalToEquation(_equation.Value, ResultsDrawProps), ResultsDrawProps);
            else
                _result = new MathResult(_equation.Value, ResultsDrawProps);
            _allAtoms = FindAtoms(_equation, 0);
            if (_allAtoms.Count == 0)
                return false;
            // The child order puts the console first, then the equation, then the result; all
            // three are marked dirty so the next PrePaint lays them out again.
            Child.Clear();
            Child.Add(Console);
            Child.Add(_equation);
            Child.Add(_result);
            _equation.MakeDirty();
            _result.MakeDirty();
            MakeDirty();
            return true;
        }

        /// <summary>
        /// Starts a session from a given equation with caller-supplied disabled and matching lists,
        /// as CreateMacro does. The disabled list is used as it is, not copied, so Freeze and
        /// FindAtoms change the caller's list. A null list gets a fresh one in
        /// Initialize(MathValue).
        /// </summary>
        public bool Initialize(MathValue orig, List<int> disabledIndices, List<List<int>> matchingIndices)
        {
            _disabledIndices = disabledIndices;
            MathValue eq = orig.Clone(EquationDrawProps);
            if (orig is MathFactor)
                eq = new MathFactor(eq, EquationDrawProps);
            if (orig is MathToDMS)
                eq = new MathToDMS(eq, EquationDrawProps);
            if (orig is MathToMagnitudePhase)
                eq = new MathToMagnitudePhase(eq, EquationDrawProps);
            if (orig is MathToMagnitudePhaseD)
                eq = new MathToMagnitudePhaseD(eq, EquationDrawProps);
            bool ret = Initialize(eq);
            if (ret == false)
                return false;
            // Without supplied groups, the grouping rules are the same as in Initialize(bool)
            // macro mode. Non-variables are not disabled here, and no check is made that an
            // enabled atom remains.
            if (matchingIndices != null)
                _matchingAtomIndices = matchingIndices;
            else
            {
                _matchingAtomIndices = new List<List<int>>();
                for (int index = 0; index < _allAtoms.Count; index++)
                {
                    _matchingAtomIndices.Add(new List<int>());
                    _matchingAtomIndices.Last().Add(index);
                    for (int otherIndex = 0; otherIndex < _allAtoms.Count; otherIndex++)
                    {
                        if ((index != otherIndex) && ((_allAtoms[index] is MathVariable) || (_allAtoms[otherIndex] is MathVariable)))
                        {
                            // Variables join only when their IDs are equal. A non-variable's ID
                            // reads as null, so a variable and a number are never grouped.
                            if ((_allAtoms[index] as MathVariable)?.ID == (_allAtoms[otherIndex] as MathVariable)?.ID)
                                _matchingAtomIndices.Last().Add(otherIndex);
                            continue;
                        }
                        if ((index != otherIndex) && (_allAtoms[index].Value == _allAtoms[otherIndex].Value))
                            _matchingAtomIndices.Last().Add(otherIndex);
                        else if ((index != otherIndex) && (_allAtoms[index].Value.Negate() == _allAtoms[otherIndex].Value))
                            _matchingAtomIndices.Last().Add(otherIndex);
                    }
                }
            }
            NextAtom().Selected = true;
            Console.SetText(MathBox.GetSelected() as MathValue);
            // A session created this way counts as changed from the start, so MacroOK pushes it
            // even when nothing was typed.
            NeedsPush = true;
            return ret;
        }

        /// <summary>
        /// The raw flag; true whenever the selected atom is not one of the binary, decimal or hex
        /// integer atoms.
        /// </summary>
        public bool IsScientific
        {
            get { return _modeScientific; }
        }
        /// <summary>
        /// Scientific mode always reports 64 bits; the Raw properties expose the last integer
        /// settings even while they are masked.
        /// </summary>
        public int ModeBits
        {
            get { return _modeScientific ? 64 : _modeBits; }
        }
        public int ModeBitsRaw
        {
            get { return _modeBits; }
        }
        /// <summary>
        /// Scientific mode always reports base 10, which lets digits 2–9 through but blocks A–F.
        /// </summary>
        public int ModeBase
        {
            get { return _modeScientific ? 10 : _modeBase; }
        }
        public int ModeBaseRaw
        {
            get { return _modeBase; }
        }

        /// <summary>
        /// Collects leaf atoms and variables depth-first. offset is the position in _allAtoms that
        /// the first atom returned by this call will take; it is used only to record
        /// custom-function body atoms as disabled. The listed node types search only chosen
        /// children; unlisted nodes search every MathValue child in order.
        /// </summary>
        private List<MathValue> FindAtoms(MathValue value, int offset)
        {
            if (value is MathAtom || value is MathVariable)
                return new List<MathValue> { value };
            List<MathValue> sum = new List<MathValue>();
            // A MathWhere whose second child is a single MathTriple yields only the atoms of that
            // triple's third child. Its first child is not searched.
            if ((value is MathWhere) && (value.Child[1] is MathTriple))
                return FindAtoms((value.Child[1] as MathTriple).Child[2] as MathValue, offset);
            // With a vertical vector of triples, each triple adds its third child's atoms, and
            // offset grows by the count gathered so far.
            if ((value is MathWhere) && (value.Child[1] is MathVerticalVec))
            {
                foreach (MathValue e in value.Child[1].Child)
                    sum.AddRange(FindAtoms((e as MathTriple)?.Child[2] as MathValue, offset + sum.Count));
                return sum;
            }
            if (value is MathZero)
                return FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset);
            // These nodes search fixed positions inside Child[1].Child[0]. MathDerivative reads
            // position 6 only when that list has at least seven children.
            if (value is MathDerivative)
            {
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset + sum.Count));
                if (value.Child[1].Child[0].Child.Count >= 7)
                    sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[6] as MathValue), offset + sum.Count));
                return sum;
            }
            if (value is MathCritical)
                return FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset);
            if (value is MathSummation)
            {
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset + sum.Count));
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[6] as MathValue), offset + sum.Count));
                return sum;
            }
            if (value is MathProduct)
            {
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset + sum.Count));
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[6] as MathValue), offset + sum.Count));
                return sum;
            }
            if (value is MathIntegral)
            {
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset + sum.Count));
                sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[6] as MathValue), offset + sum.Count));
                return sum;
            }
            // A limit expression is searched only when it does not use the variable named at
            // Child[1].Child[0].Child[2]. This applies to the inner bounds and the outer bounds
            // alike.
            if (value is MathDoubleIntegral)
            {
                string v = (value.Child[1].Child[0].Child[2] as MathVariable)?.ID;
                if (!(value.Child[1].Child[0].Child[0].Child[0].Child[4] as MathValue).UsesVariable(v))
                    sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[0].Child[0].Child[4] as MathValue), offset + sum.Count));
                if (!(value.Child[1].Child[0].Child[0].Child[0].Child[6] as MathValue).UsesVariable(v))
                    sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[0].Child[0].Child[6] as MathValue), offset + sum.Count));
                if (!(value.Child[1].Child[0].Child[4] as MathValue).UsesVariable(v))
                    sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[4] as MathValue), offset + sum.Count));
                if (!(value.Child[1].Child[0].Child[6] as MathValue).UsesVariable(v))
                    sum.AddRange(FindAtoms((value.Child[1].Child[0].Child[6] as MathValue), offset + sum.Count));
                return sum;
            }
            // These single-operand nodes take their atoms from one fixed child, either index 0 or
            // index 1 depending on the type.
            if (value is MathSquare)
                return FindAtoms((value.Child[0] as MathValue), offset);
            if (value is MathCube)
                return FindAtoms((value.Child[0] as MathValue), offset);
            if (value is MathCubeRoot)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is MathLog2)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is Math2x)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is Math10x)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is MathExp)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is MathDivInvert)
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is MathPowInvert)
                return FindAtoms((value.Child[0] as MathValue), offset);
            if (value is MathFunction1P)
                return FindAtoms((value.Child[1] as MathValue), offset);
            // MathNRoot and MathLogn skip their first child only when it is a compound expression.
            // When it is a leaf they fall through to the generic loop, which includes that leaf.
            if (value is MathNRoot && !(value.Child[0] is MathAtom) && !(value.Child[0] is MathVariable))
                return FindAtoms((value.Child[1] as MathValue), offset);
            if (value is MathLogn && !(value.Child[0] is MathAtom) && !(value.Child[0] is MathVariable))
                return FindAtoms((value.Child[2] as MathValue), offset);
            // A MathPrime whose second child is compound contributes no atoms. So does a custom
            // function that does not support macros.
            if (value is MathPrime && !(value.Child[1] is MathAtom) && !(value.Child[1] is MathVariable))
                return sum;
            if ((value as MathCustomFunction)?.SupportsMacros == false)
                return sum;
            foreach (MathBox mb in value.Child)
                if (mb is MathValue x)
                    sum.AddRange(FindAtoms(x, offset + sum.Count));
            // After a custom function's own children come the atoms of its original function. Each
            // is recorded as disabled at offset + i. With offset 5, two argument atoms and three
            // body atoms, indices 7, 8 and 9 are disabled.
            if (value is MathCustomFunction mcf)
            {
                int oldCount = sum.Count;
                sum.AddRange(FindAtoms(mcf?.OriginalFunction, offset + sum.Count));
                for (int i = oldCount; i < sum.Count; i++)
                    if (!_disabledIndices.Contains(offset + i))
                        _disabledIndices.Add(offset + i);
            }
            return sum;
        }

        /// <summary>
        /// Updates the command buttons for the selected atom and sets the numeric mode used to
        /// parse the console. Split is offered only when the atom is linked to others and is not a
        /// variable.
        /// </summary>
        public void EnableButtons()
        {
            MathValue sel = MathBox.GetSelected() as MathValue;
            if (sel == null)
                return;
            int index = GetIndex(sel);
            if (index < 0)
                return;
            if ((_matchingAtomIndices[index].Count > 1) && !(sel is MathVariable))
                SplitAvailable?.Invoke();
            else
                SplitUnavailable?.Invoke();
            // Binary, decimal and hex atoms each set their base and integer mode. The width comes
            // from the first interface the value matches, tested from Bool up to Int64. For
            // example, a hex atom holding an Int16 sets base 16 and 16 bits and raises
            // MacroInteger, MacroHex and MacroWord.
            if (sel is MathBinaryAtom)
            {
                _modeBase = 2;
                _modeScientific = false;
                MacroInteger?.Invoke();
                MacroBin?.Invoke();
                if (sel.Value is IrrationalNumber.IIrrationalBool)
                {
                    _modeBits = 1;
                    MacroBool?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt8)
                {
                    _modeBits = 8;
                    MacroByte?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt16)
                {
                    _modeBits = 16;
                    MacroWord?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt32)
                {
                    _modeBits = 32;
                    MacroDword?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt64)
                {
                    _modeBits = 64;
                    MacroQword?.Invoke();
                    return;
                }
                // An integer atom whose value matches none of the five widths throws here.
                throw new Exception();
            }
            if (sel is MathDecimalAtom)
            {
                _modeBase = 10;
                _modeScientific = false;
                MacroInteger?.Invoke();
                MacroDec?.Invoke();
                if (sel.Value is IrrationalNumber.IIrrationalBool)
                {
                    _modeBits = 1;
                    MacroBool?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt8)
                {
                    _modeBits = 8;
                    MacroByte?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt16)
                {
                    _modeBits = 16;
                    MacroWord?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt32)
                {
                    _modeBits = 32;
                    MacroDword?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt64)
                {
                    _modeBits = 64;
                    MacroQword?.Invoke();
                    return;
                }
                throw new Exception();
            }
            if (sel is MathHexAtom)
            {
                _modeBase = 16;
                _modeScientific = false;
                MacroInteger?.Invoke();
                MacroHex?.Invoke();
                if (sel.Value is IrrationalNumber.IIrrationalBool)
                {
                    _modeBits = 1;
                    MacroBool?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt8)
                {
                    _modeBits = 8;
                    MacroByte?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt16)
                {
                    _modeBits = 16;
                    MacroWord?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt32)
                {
                    _modeBits = 32;
                    MacroDword?.Invoke();
                    return;
                }
                if (sel.Value is IrrationalNumber.IIrrationalInt64)
                {
                    _modeBits = 64;
                    MacroQword?.Invoke();
                    return;
                }
                throw new Exception();
            }
            // Any other atom switches to scientific mode. _modeBits and _modeBase keep their old
            // values, but ModeBits and ModeBase mask them.
            _modeScientific = true;
            MacroScientific?.Invoke();
        }


        /// <summary>
        /// Steps cyclically to the next enabled atom. With 4 atoms, index 3 selected and {0}
        /// disabled, (3+1)%4 is 0, which is skipped, so index 1 is returned. The loop ends only if
        /// some index is enabled, which Initialize(bool) and Freeze both check.
        /// </summary>
        private MathValue NextAtom()
        {
            int index = (GetIndex(MathBox.GetSelected() as MathValue) + 1) % _allAtoms.Count;
            while (_disabledIndices.Contains(index))
                index = (index + 1) % _allAtoms.Count;
            return _allAtoms[index];
        }

        private MathValue PrevAtom()
        {
            // Adding Count - 1 instead of subtracting 1 keeps the modulo non-negative. With 4
            // atoms and index 0 selected, (0+4-1)%4 gives 3.
            int index = (GetIndex(MathBox.GetSelected() as MathValue) + _allAtoms.Count - 1) % _allAtoms.Count;
            while (_disabledIndices.Contains(index))
                index = (index + _allAtoms.Count - 1) % _allAtoms.Count;
            return _allAtoms[index];
        }

        /// <summary>
        /// Parses the console text, substitutes it into every linked atom, and rebuilds the
        /// equation through Initialize. It returns false for unparsable text, and its callers beep.
        /// </summary>
        private bool ApplyConsole()
        {
            if (Zoomed)
                Dirty = true;
            // A highlighted console still shows the atom's current value, so there is nothing to
            // apply and the call counts as success.
            if (Console.Highlight)
                return true;
            MathValue mv = MathBox.GetSelected() as MathValue;
            if (mv == null)
            {
                Cancel(this);
                return false;
            }
            try
            {
                if (IsScientific)
                {
                    var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                    long resultLong;
                    // Text with the culture's decimal separator, or text that long rejects, is
                    // parsed as a double and stored as an approximate value. "42" becomes an exact
                    // integer, while "2.5" and "1E3" become approximate values, the latter 1000.
                    if (Console.Text.Contains(nfi.NumberDecimalSeparator) || (!long.TryParse(Console.Text, out resultLong)))
                    {
                        double resultDouble;
                        if (double.TryParse(Console.Text, out resultDouble))
                        {
                            MathValue replacement = new MathAtom(IrrationalNumber.IrrationalApproximate.Create(resultDouble), EquationDrawProps);
                            // For a variable the new value is stored under its ID through the
                            // stack and MathVariable. The variable itself is used as the
                            // replacement, so the rebuilt tree still shows the variable and not a
                            // number.
                            if (mv is MathVariable)
                            {
                                Stack.VariableWhere((mv as MathVariable)?.ID);
                                MathVariable.UpdateVariable((mv as MathVariable)?.ID, replacement.Value);
                                replacement = mv;
                            }
                            Initialize(Equation.CloneReplace(GetMatchingAtoms(mv), replacement));
                            Console.SetText(MathBox.GetSelected() as MathValue);
                            NeedsPush = true;
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        MathValue replacement = new MathAtom(IrrationalNumber.IrrationalInteger.Create(resultLong), EquationDrawProps);
                        if (mv is MathVariable)
                        {
                            Stack.VariableWhere((mv as MathVariable)?.ID);
                            MathVariable.UpdateVariable((mv as MathVariable)?.ID, replacement.Value);
                            replacement = mv;
                        }
                        Initialize(Equation.CloneReplace(GetMatchingAtoms(mv), replacement));
                        Console.SetText(MathBox.GetSelected() as MathValue);
                        NeedsPush = true;
                        return true;
                    }
                }
                else
                {
                    IrrationalNumber.IIrrationalInt64 result;
                    // Integer mode parses DrawnText at the current width and wraps the value in an
                    // atom of the current base. An unsupported width or base throws, and the catch
                    // below handles it.
                    if (ModeBits == 1)
                        result = (IrrationalNumber.IIrrationalInt64)IrrationalNumber.IrrationalBool.Parse(Console.DrawnText);
                    else if (ModeBits == 8)
                        result = (IrrationalNumber.IIrrationalInt64)IrrationalNumber.IrrationalInt8.Parse(Console.DrawnText);
                    else if (ModeBits == 16)
                        result = (IrrationalNumber.IIrrationalInt64)IrrationalNumber.IrrationalInt16.Parse(Console.DrawnText);
                    else if (ModeBits == 32)
                        result = (IrrationalNumber.IIrrationalInt64)IrrationalNumber.IrrationalInt32.Parse(Console.DrawnText);
                    else if (ModeBits == 64)
                        result = (IrrationalNumber.IIrrationalInt64)IrrationalNumber.IrrationalInt64.Parse(Console.DrawnText);
                    else
                        throw new Exception();
                    MathValue replacement = null;
                    if (ModeBase == 2)
                        replacement = new MathBinaryAtom(result, EquationDrawProps);
                    else if (ModeBase == 10)
                        replacement = new MathDecimalAtom(result, EquationDrawProps);
                    else if (ModeBase == 16)
                        replacement = new MathHexAtom(result, EquationDrawProps);
                    else
                        throw new Exception();
                    if (mv is MathVariable)
                    {
                        Stack.VariableWhere((mv as MathVariable)?.ID);
                        MathVariable.UpdateVariable((mv as MathVariable)?.ID, replacement.Value);
                        replacement = mv;
                    }
                    // Here the matching atoms are looked up from the current selection taken as a
                    // MathAtom, whereas the scientific branches use mv.
                    Initialize(Equation.CloneReplace(GetMatchingAtoms(MathBox.GetSelected() as MathAtom), replacement));
                    Console.SetText(MathBox.GetSelected() as MathValue);
                    NeedsPush = true;
                    return true;
                }
            }
            catch
            {
                // On any failure the edited atom is selected again and redrawn, and false tells
                // the caller to beep.
                mv.Selected = true;
                if (Zoomed)
                    Dirty = true;
                Invalidate();
                return false;
            }
        }


        /// <summary>
        /// Fills the background of one atom according to its relation to the selection. The tests
        /// are ordered: the selected atom itself first, then its linked atoms, then enabled ones,
        /// then disabled ones, so a disabled atom linked to the selection gets the matching brush.
        /// Only the selected atom's rectangle is grown by LocalPadding on every side.
        /// </summary>
        public void PaintMacroHighlight(MathValue atom, BoxGraphics g)
        {
            int index = GetIndex(atom);
            if (index < 0)
                return;
            int selectedIndex = GetIndex(MathBox.GetSelected() as MathValue);
            if (selectedIndex < 0)
                return;
            if (index == selectedIndex)
            {
                BoxRectangleF p = new BoxRectangleF(atom.LocalLeft - atom.LocalPadding, atom.LocalTop - atom.LocalPadding, atom.LocalWidth + atom.LocalPadding * 2, atom.LocalHeight + atom.LocalPadding * 2);
                g.FillRectangle(ActiveHighlightBrush, p);
            }
            else if (_matchingAtomIndices[selectedIndex].Contains(index))
                g.FillRectangle(MatchingHighlightBrush, atom.LocalBounds);
            else if (!_disabledIndices.Contains(index))
                g.FillRectangle(EnabledHighlightBrush, atom.LocalBounds);
            else
                g.FillRectangle(DisabledHighlightBrush, atom.LocalBounds);
        }


        /// <summary>
        /// Each command receives the box it acts on, so the commands can be static fields.
        /// </summary>
        public delegate void MacroAction(MacroBox m);

        /// <summary>
        /// A highlighted console is cleared first, so the first key replaces the shown value. A
        /// lone "0" is never extended into "00". In scientific mode a zero right after "E" or "E-"
        /// is refused, so an exponent cannot start with zero.
        /// </summary>
        public static MacroAction Digit0 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if ((m.Console.Text != "0") && !(m.IsScientific && (m.Console.Text.EndsWith("E") || m.Console.Text.EndsWith("E-"))))
                m.Console.Text += "0";
        });
        /// <summary>
        /// 1 is valid in every base. It replaces a lone "0" instead of following it.
        /// </summary>
        public static MacroAction Digit1 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "1";
            else
                m.Console.Text += "1";
        });
        /// <summary>
        /// Digits 2–9 need base 10 or higher, so binary mode ignores them. Scientific mode reports
        /// base 10 and accepts them.
        /// </summary>
        public static MacroAction Digit2 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "2";
            else
                m.Console.Text += "2";
        });
        public static MacroAction Digit3 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "3";
            else
                m.Console.Text += "3";
        });
        public static MacroAction Digit4 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "4";
            else
                m.Console.Text += "4";
        });
        public static MacroAction Digit5 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "5";
            else
                m.Console.Text += "5";
        });
        public static MacroAction Digit6 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "6";
            else
                m.Console.Text += "6";
        });
        public static MacroAction Digit7 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "7";
            else
                m.Console.Text += "7";
        });
        public static MacroAction Digit8 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "8";
            else
                m.Console.Text += "8";
        });
        public static MacroAction Digit9 = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 10)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "9";
            else
                m.Console.Text += "9";
        });
        /// <summary>
        /// Digits A–F need base 16. They replace a lone "0" just as the decimal digits do.
        /// </summary>
        public static MacroAction DigitA = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "A";
            else
                m.Console.Text += "A";
        });
        public static MacroAction DigitB = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "B";
            else
                m.Console.Text += "B";
        });
        public static MacroAction DigitC = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "C";
            else
                m.Console.Text += "C";
        });
        public static MacroAction DigitD = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "D";
            else
                m.Console.Text += "D";
        });
        /// <summary>
        /// ModeBase is 10 in scientific mode, so this digit is refused there; the exponent marker
        /// comes from EE instead.
        /// </summary>
        public static MacroAction DigitE = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "E";
            else
                m.Console.Text += "E";
        });
        public static MacroAction DigitF = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase < 16)
                return;
            if (m.Console.Highlight)
                m.Console.Text = "";
            if (m.Console.Text == "0")
                m.Console.Text = "F";
            else
                m.Console.Text += "F";
        });
        /// <summary>
        /// In binary and hex integer modes, negates the console value as a two's complement number
        /// at the current width. In other modes it flips the sign of the exponent or of the number
        /// as text. A width of 1 bit matches no case and leaves the text unchanged.
        /// </summary>
        public static MacroAction Negative = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ModeBase == 2)
            {
                try
                {
                    switch (m.ModeBits)
                    {
                        case 8:
                            {
                                // The text is parsed as a signed value of the width, negated, and
                                // reinterpreted as unsigned. In 8-bit binary, "101" gives 5, then
                                // -5, then byte 251, shown as "11111011". Negating "11111011"
                                // reads -5 and returns "101".
                                var x = Convert.ToSByte(m.Console.Text, 2);
                                var y = unchecked((byte)-x);
                                m.Console.Text = Convert.ToString(y, 2);
                            }
                            break;
                        case 16:
                            {
                                var x = Convert.ToInt16(m.Console.Text, 2);
                                var y = unchecked((ushort)-x);
                                m.Console.Text = Convert.ToString(y, 2);
                            }
                            break;
                        case 32:
                            {
                                var x = Convert.ToInt32(m.Console.Text, 2);
                                var y = unchecked((uint)-x);
                                m.Console.Text = Convert.ToString(y, 2);
                            }
                            break;
                        case 64:
                            {
                                var x = Convert.ToInt64(m.Console.Text, 2);
                                var y = unchecked((ulong)-x);
                                // Convert.ToString has no overload for ulong with a base, so the
                                // bits are cast back to long. The digits are the same.
                                m.Console.Text = Convert.ToString((long)y, 2);
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    // Text that does not parse at the current width and base beeps and is left as
                    // it is.
                    StackBox.Beep();
                }
            }
            else if (m.ModeBase == 16)
            {
                try
                {
                    switch (m.ModeBits)
                    {
                        case 8:
                            {
                                var x = Convert.ToSByte(m.Console.Text, 16);
                                var y = unchecked((byte)-x);
                                // Hex output is upper-cased to match the A–F digit keys. In 8-bit
                                // mode, "05" becomes "FB".
                                m.Console.Text = Convert.ToString(y, 16).ToUpper();
                            }
                            break;
                        case 16:
                            {
                                var x = Convert.ToInt16(m.Console.Text, 16);
                                var y = unchecked((ushort)-x);
                                m.Console.Text = Convert.ToString(y, 16).ToUpper();
                            }
                            break;
                        case 32:
                            {
                                var x = Convert.ToInt32(m.Console.Text, 16);
                                var y = unchecked((uint)-x);
                                m.Console.Text = Convert.ToString(y, 16).ToUpper();
                            }
                            break;
                        case 64:
                            {
                                var x = Convert.ToInt64(m.Console.Text, 16);
                                var y = unchecked((ulong)-x);
                                m.Console.Text = Convert.ToString((long)y, 16).ToUpper();
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    StackBox.Beep();
                }
            }
            else
            {
                // When there is an exponent, its sign toggles and the mantissa is left alone:
                // "1.5E3" becomes "1.5E-3" and back again, and "E+" turns into "E-". Without an
                // exponent a leading minus is added or removed. Empty text stays empty.
                if (m.Console.Text.Contains("E-"))
                    m.Console.Text = m.Console.Text.Replace("E-", "E");
                else if (m.Console.Text.Contains("E+"))
                    m.Console.Text = m.Console.Text.Replace("E+", "E-");
                else if (m.Console.Text.Contains("E"))
                    m.Console.Text = m.Console.Text.Replace("E", "E-");
                else if (m.Console.Text.StartsWith("-"))
                    m.Console.Text = m.Console.Text.TrimStart('-');
                else if (m.Console.Text.Length > 0)
                    m.Console.Text = "-" + m.Console.Text;
            }
        });
        /// <summary>
        /// Adds the current culture's decimal separator only in scientific mode, at most once.
        /// Empty text becomes "0" followed by the separator.
        /// </summary>
        public static MacroAction Decimal = (m =>
        {
            if (!m.MacroMode)
                return;
            if (!m.IsScientific)
                return;
            var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            if (m.Console.Text == "")
                m.Console.Text = "0" + nfi.NumberDecimalSeparator;
            else if (!m.Console.Text.Contains(nfi.NumberDecimalSeparator))
                m.Console.Text += nfi.NumberDecimalSeparator;
        });
        /// <summary>
        /// Starts an exponent only if there is none yet and the text parses as a double. A
        /// fractional part is added first, so "12" becomes "12.0E". Empty text becomes "1.0E";
        /// other unparsable text is left alone.
        /// </summary>
        public static MacroAction EE = (m =>
        {
            if (!m.MacroMode)
                return;
            if (!m.IsScientific)
                return;
            if ((m.Console.Text.Contains("E")))
                return;
            var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            double resultDouble;
            if (double.TryParse(m.Console.Text, out resultDouble))
            {
                if (!m.Console.Text.Contains(nfi.NumberDecimalSeparator))
                    m.Console.Text += nfi.NumberDecimalSeparator + "0";
                m.Console.Text += "E";
            }
            else if (m.Console.Text == "")
                m.Console.Text = "1" + nfi.NumberDecimalSeparator + "0E";
        });
        /// <summary>
        /// Commits the console and moves to the next enabled atom, or beeps if the text did not
        /// parse. Zoomed layout centres the equation on the selection, so a change of selection
        /// must mark the box dirty for PrePaint to lay it out again.
        /// </summary>
        public static MacroAction ApplyMoveForward = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ApplyConsole())
            {
                m.NextAtom().Selected = true;
                m.Console.SetText(MathBox.GetSelected() as MathValue);
                if (m.Zoomed)
                    m.Dirty = true;
                m.Invalidate();
            }
            else
                StackBox.Beep();
        });
        /// <summary>
        /// Abandons typed text by reloading the console from the selected atom. It steps back only
        /// when the console was highlighted, that is, when nothing had been typed.
        /// </summary>
        public static MacroAction DiscardMoveBackward = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.Console.Highlight)
                m.PrevAtom().Selected = true;
            m.Console.SetText(MathBox.GetSelected() as MathValue);
            if (m.Zoomed)
                m.Dirty = true;
            m.Invalidate();
        });
        /// <summary>
        /// Unlinks the selected atom so that later edits change only that atom. Its index is
        /// removed from every other group and its own group is cut back to itself. With groups
        /// {0,2}, {1}, {2,0}, splitting index 2 leaves {0}, {1}, {2}. Variables are linked by name
        /// and cannot be split.
        /// </summary>
        public static MacroAction Split = (m =>
        {
            if (!m.MacroMode)
                return;
            MathValue sel = MathBox.GetSelected() as MathValue;
            if (sel == null)
                return;
            if (sel is MathVariable)
                return;
            int index = m.GetIndex(sel);
            if (index < 0)
                return;
            for (int i = 0; i < m._matchingAtomIndices.Count; i++)
                if (i != index)
                    m._matchingAtomIndices[i].Remove(index);
            m._matchingAtomIndices[index].RemoveRange(1, m._matchingAtomIndices[index].Count - 1);
            m.Invalidate();
            m.EnableButtons();
        });
        public static MacroAction MemoryRecall = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.Stack.Memory != null)
            {
                // Recalling beeps when the memory's type conflicts with the mode: an integer value
                // in scientific mode, or a non-integer value in an integer mode. Otherwise the
                // value is shown in the current base and un-highlighted so that the next apply
                // commits it.
                if (m.IsScientific == (m.Stack.Memory.Results.Value is IrrationalNumber.IIrrationalInt64))
                    StackBox.Beep();
                else
                {
                    m.Console.SetText(MathAtom.EquationFromResult(m.Stack.Memory.Results, m.ModeBase));
                    m.Console.Highlight = false;
                }
            }
            else
                StackBox.Beep();
        });
        /// <summary>
        /// Toggles whether the selected atom can be stepped to. Re-enabling an atom also applies
        /// the console and moves on.
        /// </summary>
        public static MacroAction Freeze = (m =>
        {
            if (!m.MacroMode)
                return;
            int index = m.GetIndex(MathBox.GetSelected() as MathValue);
            if (index < 0)
                return;
            if (m._disabledIndices.Contains(index))
            {
                m._disabledIndices.Remove(index);
                ApplyMoveForward(m);
            }
            else
            {
                // Disabling is allowed only if at least one atom stays enabled. With 3 atoms and 1
                // disabled, 2 < 3 allows it. With 2 disabled, 3 < 3 refuses and beeps. This keeps
                // NextAtom's loop finite.
                if ((m._disabledIndices.Count + 1) < m._allAtoms.Count)
                {
                    m._disabledIndices.Add(index);
                    m.NextAtom().Selected = true;
                    // The console shows the newly selected atom's value, highlighted, so the next
                    // digit replaces it.
                    m.Console.Text = (MathBox.GetSelected() as MathValue)?.Value?.ToString();
                    m.Console.Highlight = true;
                    m.EnableButtons();
                    if (m.Zoomed)
                        m.Dirty = true;
                    m.Invalidate();
                }
                else
                    StackBox.Beep();
            }
        });

        /// <summary>
        /// ZoomFit scales the whole equation to the space available. ZoomSmall and ZoomBig draw it
        /// at a fixed scale, centred on the selection and clipped.
        /// </summary>
        public enum ZoomEnum
        {
            ZoomFit, ZoomSmall, ZoomBig
        }

        public ZoomEnum ZoomAmount { get; set; }

        public bool Zoomed
        {
            get { return ZoomAmount != ZoomEnum.ZoomFit; }
        }

        /// <summary>
        /// Cycles the zoom level. From Fit it goes to Small only if the fitted scale, the x-scale
        /// element of the transform, is below 0.75. A fitted scale of 0.5 goes to Small, while 0.9
        /// skips straight to Big, since Small would make it smaller. Then Small goes to Big and Big
        /// goes back to Fit.
        /// </summary>
        public static MacroAction Zoom = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.ZoomAmount == ZoomEnum.ZoomFit)
                if (m.Equation.Transform.Elements[0] < smallEquationScale)
                    m.ZoomAmount = ZoomEnum.ZoomSmall;
                else
                    m.ZoomAmount = ZoomEnum.ZoomBig;
            else if (m.ZoomAmount == ZoomEnum.ZoomSmall)
                m.ZoomAmount = ZoomEnum.ZoomBig;
            else
                m.ZoomAmount = ZoomEnum.ZoomFit;
            m.Dirty = true;
            m.Invalidate();
        });

        /// <summary>
        /// Removes the last character; empty text is left unchanged.
        /// </summary>
        public static MacroAction Backspace = (m =>
        {
            if (!m.MacroMode)
                return;
            if (m.Console.Text.Length > 0)
                m.Console.Text = m.Console.Text.Substring(0, m.Console.Text.Length - 1);
        });
        public static MacroAction Clear = (m =>
        {
            if (!m.MacroMode)
                return;
            m.Console.Text = "";
        });

        /// <summary>
        /// Opens linked macro editing on the selected stack item. If nothing is selected,
        /// StackBox.UpArrow is called and the selection is checked again, with a beep when there is
        /// still none. The item and its selected part are saved before Initialize so that the exit
        /// actions can restore them.
        /// </summary>
        public static MacroAction ShowMacro = (m =>
        {
            if (m.MacroMode)
                return;
            if (StackItem.GetSelected() == null)
            {
                StackBox.UpArrow(m.Stack);
                if (StackItem.GetSelected() == null)
                {
                    StackBox.Beep();
                    return;
                }
            }
            m._itemBeingEdited = StackItem.GetSelected();
            m._whatWasSelected = m._itemBeingEdited?.SelectedSubItemType ?? StackItem.SelectedSubItemTypeEnum.Equation;
            var ret = m.Initialize(true);
            if (ret == false)
                StackBox.Beep();
            else
            {
                m.MacroMode = true;
                m.EnterMacroMode?.Invoke();
            }
        });
        /// <summary>
        /// The same as ShowMacro, except that Initialize(false) leaves every atom unlinked.
        /// Non-variables are still disabled when the equation has variables.
        /// </summary>
        public static MacroAction ShowEdit = (m =>
        {
            if (m.MacroMode)
                return;
            if (StackItem.GetSelected() == null)
            {
                StackBox.UpArrow(m.Stack);
                if (StackItem.GetSelected() == null)
                {
                    StackBox.Beep();
                    return;
                }
            }
            m._itemBeingEdited = StackItem.GetSelected();
            m._whatWasSelected = m._itemBeingEdited?.SelectedSubItemType ?? StackItem.SelectedSubItemTypeEnum.Equation;
            var ret = m.Initialize(false);
            if (ret == false)
                StackBox.Beep();
            else
            {
                m.MacroMode = true;
                m.EnterMacroMode?.Invoke();
            }
        });

        /// <summary>
        /// Pushes the edited equation onto the stack as a new item. Typed text is applied first,
        /// and a parse failure beeps and stops. The copy uses the stack's draw props, and its
        /// result is chosen by the same rules as in Initialize(MathValue).
        /// </summary>
        public static MacroAction MacroPush = (m =>
        {
            if (!m.MacroMode)
                return;
            if (!m.Console.Highlight)
                if (!m.ApplyConsole())
                {
                    StackBox.Beep();
                    return;
                }
            MathValue eq = m.Equation;
            MathValue eqClone = eq.Clone(StackBox.EquationDrawProps);
            if (eq is MathFactor)
                eqClone = new MathFactor(eqClone, StackBox.EquationDrawProps);
            if (eq is MathToDMS)
                eqClone = new MathToDMS(eqClone, StackBox.EquationDrawProps);
            if (eq is MathToMagnitudePhase)
                eqClone = new MathToMagnitudePhase(eqClone, StackBox.EquationDrawProps);
            if (eq is MathToMagnitudePhaseD)
                eqClone = new MathToMagnitudePhaseD(eqClone, StackBox.EquationDrawProps);
            MathValue res;
            if (eqClone.Value is IrrationalNumber.IIrrationalInt64)
                res = new MathResult(eqClone.Value as IrrationalNumber.IIrrationalInt64, m.Stack, StackBox.ResultsDrawProps);
            else if (eqClone is MathToDMS)
                res = new MathResult(new MathDMS(eqClone.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            else if (eqClone is MathToMagnitudePhase)
                res = new MathResult(MathToMagnitudePhase.IrrationalToEquation(eqClone.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            else if (eqClone is MathToMagnitudePhaseD)
                res = new MathResult(MathToMagnitudePhaseD.IrrationalToEquation(eqClone.Value, StackBox.ResultsDrawProps), StackBox.ResultsDrawProps);
            else
                res = new MathResult(eqClone.Value, StackBox.ResultsDrawProps);
            // The selected atom is captured before the push and selected again after it, so
            // editing goes on at the same place.
            MathBox mb = MathBox.GetSelected();
            if (mb == null)
            {
                Cancel(m);
                return;
            }
            m.Stack.Console.Text = "";
            m.Stack.Push(new StackItem(eqClone, res));
            mb.Selected = true;
            if (m.Zoomed)
                m.Dirty = true;
            m.Invalidate(true);
            // After this, the exit actions restore the selection on the newly pushed item, not on
            // the item that was opened.
            m._itemBeingEdited = m.Stack.Peek;
            m.NeedsPush = false;
        });

        /// <summary>
        /// Commits the console and pushes any unpushed change. It leaves macro mode only when the
        /// console ends up highlighted; otherwise the box stays open. Clearing the equation and
        /// result makes PrePaint and Paint do nothing.
        /// </summary>
        public static MacroAction MacroOK = (m =>
        {
            if (!m.MacroMode)
                return;
            ApplyMoveForward(m);
            if (m.NeedsPush)
                MacroPush(m);
            if (!m.Console.Highlight)
                return;
            m._itemBeingEdited?.SelectSubItem(m._whatWasSelected);
            m.MacroMode = false;
            m.ExitMacroMode?.Invoke();
            m._equation = null;
            m._result = null;
            m.Dirty = false;
        });
        /// <summary>
        /// Like MacroOK, but the edited equation is written back into the original stack item
        /// through MacroUpdate and nothing is pushed.
        /// </summary>
        public static MacroAction EditOK = (m =>
        {
            if (!m.MacroMode)
                return;
            ApplyMoveForward(m);
            if (!m.Console.Highlight)
                return;
            m._itemBeingEdited?.MacroUpdate(m.Equation.Clone(StackBox.EquationDrawProps), m.Stack);
            m._itemBeingEdited?.SelectSubItem(m._whatWasSelected);
            m.MacroMode = false;
            m.ExitMacroMode?.Invoke();
            m._equation = null;
            m._result = null;
            m.Dirty = false;
        });
        /// <summary>
        /// Leaves macro mode without pushing or writing back. The selection is cleared before the
        /// original item's part is selected again.
        /// </summary>
        public static MacroAction Cancel = (m =>
        {
            if (!m.MacroMode)
                return;
            MathBox.Deselect();
            m._itemBeingEdited?.SelectSubItem(m._whatWasSelected);
            m.MacroMode = false;
            m.ExitMacroMode?.Invoke();
            m._equation = null;
            m._result = null;
            m.Dirty = false;
        });

        /// <summary>
        /// Solves for the selected variable and puts the root into the console, where ApplyConsole
        /// applies it. It beeps when not in scientific mode, when the console does not parse, or
        /// when no finite root is found. The parsed number only gates the call; the starting value
        /// comes from compute_solve.
        /// </summary>
        public static MacroAction MacroSolve = (m =>
        {
            double resultDouble;
            if (m.IsScientific && double.TryParse(m.Console.Text, out resultDouble))
            {
                var res = compute_solve(m._equation, null, null);
                if ((res != null) && res.IsFinite())
                {
                    m.Console.Text = res.approximate.ToString();
                    m.ApplyConsole();
                }
                else
                    StackBox.Beep();
            }
            else
                StackBox.Beep();
        });

        /// <summary>
        /// Pushes only the selected atom, cloned with its own result, as a new stack item. The
        /// equation is left open for further editing.
        /// </summary>
        public static MacroAction MacroPushConsole = (m =>
        {
            if (!m.MacroMode)
                return;
            if (!m.Console.Highlight)
                if (!m.ApplyConsole())
                {
                    StackBox.Beep();
                    return;
                }
            MathValue eq = ((MathBox.GetSelected() as MathValue)?.Clone(StackBox.EquationDrawProps));
            MathValue res = (eq == null) ? null : new MathResult(eq.Value, m.Stack, StackBox.ResultsDrawProps);
            MathBox mb = MathBox.GetSelected();
            if (mb == null)
            {
                Cancel(m);
                return;
            }
            m.Stack.Console.Text = "";
            m.Stack.Push(new StackItem(eq, res));
            mb.Selected = true;
            if (m.Zoomed)
                m.Dirty = true;
            m.Invalidate(true);
        });

        /// <summary>
        /// Lays out the children. The console goes at the bottom, the result above it, and the
        /// equation in the space at the top. Layout is skipped when nothing is dirty and the size
        /// is unchanged, and always skipped when no equation is loaded.
        /// </summary>
        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            if (!Dirty && (size.Width == LocalWidth) && (size.Height == LocalHeight))
                return;
            if ((_equation == null) || (_result == null))
                return;
            LocalUpperLeft = new PointF(0, 0);
            LocalLowerRight = size.ToPointF();
            Console.PrePaint(g, size);
            // yScrollTop ends up as the y coordinate of the console's top edge. The fitted layout
            // must keep the result above it.
            float yScrollTop = LocalBottom;
            Console.Translate(
                Console.LowerLeft,
                new PointF(0, yScrollTop));
            yScrollTop -= Console.Height;
            // Dividing by the current x-scale resets the result to its natural size before it is
            // measured, so scales do not pile up over repeated layouts. The scale is then min(1,
            // width / (result width + 2 × padding)). For a width of 200, a result width of 300 and
            // padding 10, that is 200/320 = 0.625.
            _result.TransformScale(1 / _result.Transform.Elements[0], 1 / _result.Transform.Elements[0]);
            _result.PrePaint(g);
            var rscale = Math.Min(maxResultScale, size.Width / (_result.Width + 2 * _equation.Padding));
            _result.TransformScale(rscale, rscale);
            _equation.TransformScale(1 / _equation.Transform.Elements[0], 1 / _equation.Transform.Elements[0]);
            _equation.PrePaint(g);
            // Checks whether the equation at each zoom scale would be too wide, or too tall once
            // the result and console are stacked under it. Zoom is offered only when even the big
            // scale overflows.
            var smallOverflows = ((_equation.Width * smallEquationScale + 2 * _equation.Padding * smallEquationScale) > LocalWidth) || ((_equation.Height * smallEquationScale + 2 * _equation.Padding * smallEquationScale + (_result.Height + 2 * _result.Padding) + Console.Height) > LocalHeight);
            var bigOverflows = ((_equation.Width * bigEquationScale + 2 * _equation.Padding * bigEquationScale) > LocalWidth) || ((_equation.Height * bigEquationScale + 2 * _equation.Padding * bigEquationScale + (_result.Height + 2 * _result.Padding) + Console.Height) > LocalHeight);
            if (bigOverflows)
                ZoomAvailable?.Invoke();
            else
                ZoomUnavailable?.Invoke();
            // Fixed-scale layout applies at Big, or at Small when Small overflows. A Small
            // equation that fits is fitted instead.
            if ((ZoomAmount == ZoomEnum.ZoomBig) || ((ZoomAmount == ZoomEnum.ZoomSmall) & smallOverflows))
            {
                if (ZoomAmount == ZoomEnum.ZoomBig)
                    _equation.TransformScale(bigEquationScale, bigEquationScale);
                else if (ZoomAmount == ZoomEnum.ZoomSmall)
                    _equation.TransformScale(smallEquationScale, smallEquationScale);
                // The visible equation area is the whole width by the height left above the result
                // and console. Paint clips the equation to this same rectangle.
                BoxRectangleF eqZoomedClipRect = new BoxRectangleF(0, 0, LocalWidth, LocalHeight - Console.Height - _result.Height - 2 * _result.Padding - _equation.Padding);
                PointF eqZoomedClipCenter = new PointF(eqZoomedClipRect.Location.X + eqZoomedClipRect.Size.Width / 2, eqZoomedClipRect.Location.Y + eqZoomedClipRect.Size.Height / 2);
                MathBox sel = MathBox.GetSelected() ?? _equation;
                // The selection's centre, mapped into this box's coordinates, is moved to the
                // centre of the visible area. Without a selection the equation's own centre is
                // used.
                PointF zeroPointInParent = sel.AccumulateTransform().TransformPoint(sel.LocalMiddle);
                _equation.Translate(zeroPointInParent, eqZoomedClipCenter);
                // The edges are then clamped so that no empty gap opens inside the visible area.
                // An equation that ends left of the right margin is pushed right, and likewise for
                // the left, bottom and top edges.
                if (_equation.Right < (LocalWidth - _equation.Padding))
                    _equation.Translate(_equation.MiddleRight, new PointF(LocalWidth - _equation.Padding, _equation.Middle.Y));
                if (_equation.Left > _equation.Padding)
                    _equation.Translate(_equation.MiddleLeft, new PointF(_equation.Padding, _equation.Middle.Y));
                if (_equation.Bottom < (LocalHeight - Console.Height - _result.Height - 2 * _result.Padding - _equation.Padding))
                    _equation.Translate(_equation.LowerMiddle, new PointF(_equation.Middle.X, LocalHeight - Console.Height - _result.Height - 2 * _result.Padding - _equation.Padding));
                if (_equation.Top > _equation.Padding)
                    _equation.Translate(_equation.UpperMiddle, new PointF(_equation.Middle.X, _equation.Padding));
                // The result sits right-aligned just below the equation, but is pulled up when it
                // would run into the console.
                _result.Translate(_result.UpperRight, new PointF(LocalWidth - _result.Padding, _equation.Bottom + _equation.Padding + _result.Padding));
                if (_result.Bottom > (Console.Top - _result.Padding))
                    _result.Translate(_result.LowerRight, new PointF(LocalRight - _result.Padding, Console.Top - _result.Padding));
            }
            else
            {
                // Fitted layout shrinks the equation to the width (never enlarging it) and puts
                // the result below it. If the result then reaches past the console's top, both are
                // scaled again by yScrollTop / (result bottom + padding). For 300 and 400 that is
                // 0.75.
                var scale = Math.Min(1, size.Width / (_equation.Width + 2 * _equation.Padding));
                _equation.TransformScale(scale, scale);
                _equation.Translate(_equation.UpperLeft, new PointF(_equation.Padding, _equation.Padding));
                _result.Translate(_result.UpperRight, new PointF(LocalWidth - _result.Padding, _equation.Bottom + _equation.Padding + _result.Padding));
                if ((_result.Bottom + _result.Padding) > yScrollTop)
                {
                    scale = yScrollTop / (_result.Bottom + _result.Padding);
                    _equation.TransformScale(scale, scale);
                    _equation.Translate(_equation.UpperLeft, new PointF(_equation.Padding, _equation.Padding));
                    _result.TransformScale(scale, scale);
                    _result.Translate(_result.UpperRight, new PointF(LocalWidth - _result.Padding, _equation.Bottom + _equation.Padding + _result.Padding));
                }
            }
            Dirty = false;
        }

        /// <summary>
        /// Draws the background, then the equation clipped to the area above the result, then the
        /// result and console clipped to the whole box. Highlights are painted before the equation
        /// so that the equation's text lies on top of them.
        /// </summary>
        public override void Paint(BoxGraphics g)
        {
            if ((_equation == null) || (_result == null))
                return;
            PushMatrix(g);
            g.FillRectangle(ConsoleDrawProps.BackBrush, LocalLeft, LocalTop, LocalWidth, LocalHeight);
            g.EnableClipping(new BoxRectangleF(0, 0, LocalWidth, LocalHeight - Console.Height - _result.Height - 2 * _result.Padding - _equation.Padding));
            _equation.PaintMacroHighlight(this, g);
            _equation.Paint(g);
            g.DisableClipping();
            g.EnableClipping(LocalBounds);
            _result.Paint(g);
            Console.Paint(g);
            PopMatrix(g);
            g.DisableClipping();
        }

        /// <summary>
        /// A click inside the equation is converted into the equation's local coordinates with the
        /// inverse transform and passed to its macro click handling. If that handles it, the
        /// console shows the new selection. A click on the console goes to the base class; any
        /// other click returns false.
        /// </summary>
        public override bool MouseClick(PointF pt)
        {
            if(_equation.Bounds.Contains(pt))
            {
                if(_equation.MacroMouseClick(_equation.Transform.InvertTransformPoint(pt)))
                {
                    Console.SetText(MathBox.GetSelected() as MathValue);
                    if (Zoomed)
                        Dirty = true;
                    Invalidate();
                    return true;
                }
            }
            else if(Console.Bounds.Contains(pt))
            {
                return base.MouseClick(pt);
            }
            return false;
        }

        /// <summary>
        /// Opens macro mode on an equation that belongs to no stack item, with given disabled and
        /// matching lists. Because no item is saved, the exit actions restore no selection.
        /// Initialize sets NeedsPush, so MacroOK pushes the result.
        /// </summary>
        public void CreateMacro(MathValue eq, List<int> disabledIndices, List<List<int>> matchingIndices)
        {
            _itemBeingEdited = null;
            _whatWasSelected = StackItem.SelectedSubItemTypeEnum.Equation;
            if(Initialize(eq, disabledIndices, matchingIndices) == false)
            {
                StackBox.Beep();
                return;
            }
            MacroMode = true;
            EnterMacroMode?.Invoke();
        }

        /// <summary>
        /// Finds a root for one variable. When no variable is passed, the selected variable is
        /// used, with its value as the starting guess. Inside a MathWhere, a selected right-hand
        /// value instead names the variable on its triple's left-hand side and gives the guess. It
        /// returns null when the variable or the guess is missing.
        /// </summary>
        private static IrrationalNumber.Irrational compute_solve(MathValue equation, MathVariable variable, IrrationalNumber.Irrational initialValue)
        {
            if (variable == null)
            {
                variable = MathBox.GetSelected() as MathVariable;
                if (initialValue == null)
                    initialValue = variable?.Value;
            }
            if ((variable == null) && (equation is MathWhere))
            {
                variable = ((MathBox.GetSelected()?.Parent as MathTriple)?.LHS as MathVariable);
                if (initialValue == null)
                    initialValue = ((MathBox.GetSelected() as MathValue)?.Value);
            }
            if ((variable == null) || (initialValue == null))
                return null;
            // A MathWhere is solved on its first child, with the variable and guess already fixed,
            // so the second step of the search is not repeated.
            if (equation is MathWhere)
                return compute_solve((equation.Child[0] as MathValue), variable, initialValue);
            // An equation is solved as LHS − RHS reaching zero; for LHS x*2 and RHS 6 the function
            // handed to compute_zero is x*2 − 6. Any other expression is solved for the point
            // where its own value is zero.
            if (equation is MathEquals)
                return MathZero.compute_zero(input => (equation as MathEquals).LHS.SingleVarFunction(variable.ID)(input) - (equation as MathEquals).RHS.SingleVarFunction(variable.ID)(input), initialValue);
            else
                return MathZero.compute_zero(equation.SingleVarFunction(variable.ID), initialValue);
        }
    }
}
