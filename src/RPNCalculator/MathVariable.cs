/*
 * Represents a named variable whose definition and current value live in one static map keyed by
 * ID and shared by every MathVariable. Nodes keep only the ID and read their name parts and Value
 * from the map, so a stored update shows in every tree that uses the variable. Static methods
 * define, update and query entries, Write and Read save and restore the whole map as XML, and
 * ActionMaker builds the stack action that pushes a variable or multiplies a popped operand by it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using IrrationalNumber;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using static RPNCalculator.StackBox;

namespace RPNCalculator
{
	public class MathVariable : MathConstant
	{
		/// <summary>
		/// Takes the display parts from the map entry, passing its Lhs as the parameter; an
		/// undefined ID throws from the dictionary indexer, so the variable must be defined first.
		/// </summary>
		public MathVariable(string id, DrawProps draw)
			: base(_valueMap[id].Name, _valueMap[id].Superscript, _valueMap[id].Subscript, _valueMap[id].Lhs,
				Irrational.Zero, draw)
		{
			ID = id;
		}

		/// <summary>
		/// Rebuilds from the ID alone, so the clone picks up the map's current name parts.
		/// </summary>
		public override MathValue Clone(DrawProps draw)
		{
			return new MathVariable(ID, draw);
		}
		public override MathValue CloneReplace(List<MathValue> oldValues, MathValue newValue, DrawProps draw)
		{
			// Only the first entry of oldValues is checked, by ID, so the list must not be empty;
			// on a match the replacement is cloned and keeps this node's selection.
			if ((oldValues[0] as MathVariable)?.ID == ID)
			{
				MathValue clone = newValue.Clone(draw);
				if (Selected)
					clone.Selected = true;
				return clone;
			}
			return Clone(draw);
		}

		public override void PaintMacroHighlight(MacroBox m, BoxGraphics g)
		{
			PushMatrix(g);
			m.PaintMacroHighlight(this, g);
			PopMatrix(g);
		}

		/// <summary>
		/// Maps this variable to its position in variableId; e.g. with {"x","y"} and ID "y" the
		/// function returns input[1]. If the ID is absent it returns Value, read from the map on
		/// each call.
		/// </summary>
		public override Func<Irrational[], Irrational> MultiVarFunction(string[] variableId)
		{
			int index = Array.IndexOf(variableId, ID);
			if (index < 0)
				return input => Value;
			return input => input[index];
		}

		public override bool UsesVariable(string id)
		{
			return (id == ID);
		}

		public override bool UsesVariable(string[] id)
		{
			return id.Contains(ID);
		}

		/// <summary>
		/// Walks the tree depth first, collecting the ID of this node and of every child that is a
		/// MathValue; Distinct drops repeats while keeping first-seen order, and null gives an
		/// empty list.
		/// </summary>
		public static List<string> FindVariables(MathValue value)
		{
			List<string> results = new List<string>();
			if (value == null)
				return results;
			MathVariable variable = value as MathVariable;
			if (variable != null)
				results.Add(variable.ID);
			foreach (MathBox b in value.Child)
			{
				results.AddRange(FindVariables(b as MathValue));
			}
			return results.Distinct().ToList();
		}

		public string ID { get; protected set; }

		public override bool MacroMouseClick(PointF pt)
		{
			if (!Selected)
			{
				Selected = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Static store of every variable definition, keyed by ID; DefineVariable adds entries and
		/// UpdateVariable changes only their value.
		/// </summary>
		private static Dictionary<string, VariableStruct> _valueMap = new Dictionary<string, VariableStruct>();
		/// <summary>
		/// A struct, so reading it from the map yields a copy that must be written back to take
		/// effect.
		/// </summary>
		private struct VariableStruct
		{
			public string Name;
			public string Superscript;
			public string Subscript;
			public string Lhs;
			public Irrational Value;

			public VariableStruct(string name, string superscript, string subscript, string lhs)
			{
				Name = name;
				Superscript = superscript;
				Subscript = subscript;
				Lhs = lhs;
				Value = Irrational.Zero;
			}

			public VariableStruct(string name, string superscript, string subscript, string lhs, Irrational value)
			{
				Name = name;
				Superscript = superscript;
				Subscript = subscript;
				Lhs = lhs;
				Value = value;
			}
		}

		/// <summary>
		/// Dictionary.Add throws on an ID that is already defined; UpdateOrDefineVariable checks
		/// first.
		/// </summary>
		public static void DefineVariable(string name, string superscript, string subscript, string lhs, string id)
		{
			_valueMap.Add(id, new VariableStruct(name, superscript, subscript, lhs));
		}

		public static void DefineVariable(string name, string superscript, string subscript, string lhs,
			string id, Irrational value)
		{
			_valueMap.Add(id, new VariableStruct(name, superscript, subscript, lhs, value));
		}

		/// <summary>
		/// For an existing ID only the value changes and the old name parts are kept.
		/// </summary>
		public static void UpdateOrDefineVariable(string name, string superscript, string subscript, string lhs,
			string id, Irrational value)
		{
			if (IsVariableDefined(id))
				UpdateVariable(id, value);
			else
				DefineVariable(name, superscript, subscript, lhs, id, value);
		}

		public static bool IsVariableDefined(string id)
		{
			return _valueMap.ContainsKey(id);
		}

		/// <summary>
		/// Reads, changes and stores back, because changing the struct copy alone would leave the
		/// map untouched; throws for an undefined ID.
		/// </summary>
		public static void UpdateVariable(string id, Irrational value)
		{
			VariableStruct vs = _valueMap[id];
			vs.Value = value;
			_valueMap[id] = vs;
		}

		public static Irrational GetValue(string id)
		{
			return _valueMap[id].Value;
		}

		/*
		 * MathBox Serialization needs to be separated. The structure needs to be stored
		 * so that when the recreated MathBox tree is executed, changes to the id value
		 * are updated objectively.
		 */
		public static void Write(XmlWriter xml)
		{
			// Each variable becomes an element named by its ID, using the same attribute names
			// that Read looks for.
			foreach (KeyValuePair<string, VariableStruct> pair in _valueMap)
			{
				xml.WriteStartElement(pair.Key);
				xml.WriteAttributeString("label", pair.Value.Name);
				if (pair.Value.Superscript != null)
					xml.WriteAttributeString("superscript", pair.Value.Superscript);
				if (pair.Value.Subscript != null)
					xml.WriteAttributeString("subscript", pair.Value.Subscript);
				if (pair.Value.Lhs != null)
					xml.WriteAttributeString("parameter", pair.Value.Lhs);
				// Integers and approximations are written as invariant-culture text so Read parses
				// them the same way under any locale; any other Irrational is binary serialized
				// and written as base64 element content.
				if (pair.Value.Value as IrrationalInteger != null)
					xml.WriteAttributeString("integer",
						(pair.Value.Value as IrrationalInteger)?.integer
						.ToString(System.Globalization.CultureInfo.InvariantCulture));
				else if (pair.Value.Value as IrrationalApproximate != null)
					xml.WriteAttributeString("approximate",
						(pair.Value.Value as IrrationalApproximate)?.approximate
						.ToString(System.Globalization.CultureInfo.InvariantCulture));
				else
				{
					MemoryStream ms = new MemoryStream();
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(ms, pair.Value.Value);
					byte[] bytes = new byte[ms.Length];
					ms.Position = 0;
					ms.Read(bytes, 0, (int)ms.Length);
					xml.WriteBase64(bytes, 0, bytes.Length);
				}
				xml.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads every child of /root/variables, taking the element name as the ID. Existing
		/// definitions keep their name parts and only the value is replaced; a node with neither
		/// value attribute nor text leaves the value as it was.
		/// </summary>
		public static void Read(XmlDocument xml)
		{
			foreach (XmlNode node in xml.SelectNodes("/root/variables/*"))
			{
				string name = node.Attributes?.GetNamedItem("label")?.Value;
				string superscript = node.Attributes?.GetNamedItem("superscript")?.Value;
				string subscript = node.Attributes?.GetNamedItem("subscript")?.Value;
				string parameter = node.Attributes?.GetNamedItem("parameter")?.Value;
				string id = node.Name;
				string integer = node.Attributes?.GetNamedItem("integer")?.Value;
				string approximate = node.Attributes?.GetNamedItem("approximate")?.Value;
				if (!IsVariableDefined(id))
					DefineVariable(name, superscript, subscript, parameter, id);
				if (integer != null)
					UpdateVariable(id, IrrationalNumber.IrrationalInteger.Create(Int64.Parse(integer, System.Globalization.CultureInfo.InvariantCulture)));
				else if (approximate != null)
					UpdateVariable(id,
						IrrationalNumber.IrrationalApproximate.Create(
							double.Parse(approximate, System.Globalization.CultureInfo.InvariantCulture)));
				else if (node.InnerText.Length > 0)
				{
					byte[] bytes = Convert.FromBase64String(node.InnerText);
					MemoryStream ms = new MemoryStream(bytes);
					BinaryFormatter formatter = new BinaryFormatter();
					// The binder limits which types the formatter may create; a rejected type
					// raises SerializationException out of Read.
					formatter.Binder = new IrrationalBinder();
					object value = formatter.Deserialize(ms);
					UpdateVariable(id, value as Irrational);
				}
			}
		}

		/// <summary>
		/// Same flow as MathConstant.ActionMaker, but each push builds a new MathVariable from the
		/// ID, so the equation node keeps reading the live value.
		/// </summary>
		public static StackBox.StackAction ActionMaker(String id)
		{
			return s =>
			{
				s.LastX = s.Peek;
				if (s.Console.Text.Length > 0)
				{
					// Multiply LHS against this.
					if (!s.EnsureParameters(1))
						return;
					MathValue lhs = s.Pop(false).Equation.StripDisplay();
					// Wrap lower-priority expressions in parentheses.
					if (lhs.Priority < PriorityMultiplyDivide)
						lhs = new MathParen(lhs, EquationDrawProps);
					MathMultiply multiply = new MathMultiply(lhs, new MathVariable(id, EquationDrawProps),
						EquationDrawProps);
					MathResult result = new MathResult(multiply.Value, s, ResultsDrawProps);
					s.Push(new StackItem(multiply, result));
					return;
				}
				// Apply this.
				MathValue node = new MathVariable(id, EquationDrawProps);
				// The result display takes the value at push time, while the equation node follows
				// later updates in the map.
				MathValue resultNode = new MathResult(node.Value, s, ResultsDrawProps);
				s.Push(new StackItem(node, resultNode));
			};
		}

		public static Action ActionMaker(String id, StackBox s)
		{
			return () =>
			{
				ActionMaker(id).Invoke(s);
			};
		}

		public static String[] DefinedIDs()
		{
			return _valueMap.Select(x => x.Key).ToArray();
		}

		/// <summary>
		/// Read on every access, so it throws if the ID was never defined.
		/// </summary>
		public override Irrational Value => _valueMap[ID].Value;

		/// <summary>
		/// Like MathConstant.Serialize plus the ID attribute that DeserializeBlock needs to find
		/// the map entry.
		/// </summary>
		public override void Serialize(XmlWriter x)
		{
			x.WriteStartElement(GetType().FullName);
			x.WriteAttributeString("label", _name.ToString());
			if (_superscript != null)
				x.WriteAttributeString("superscript", _superscript.ToString());
			if (_subscript != null)
				x.WriteAttributeString("subscript", _subscript.ToString());
			if (_parameter != null)
				x.WriteAttributeString("parameter", _parameter.ToString());
			x.WriteAttributeString("ID", ID);
			SerializeIrrational(Value, x, true);
			x.WriteEndElement();
		}

		/// <summary>
		/// Restores the definition and value, creating the entry if needed, then pushes through
		/// ActionMaker, which checks console text as any other use does.
		/// </summary>
		public static void DeserializeBlock(StackBox s, XmlNode x)
		{
			string name = x.Attributes?.GetNamedItem("label")?.Value;
			string superscript = x.Attributes?.GetNamedItem("superscript")?.Value;
			string subscript = x.Attributes?.GetNamedItem("subscript")?.Value;
			string parameter = x.Attributes?.GetNamedItem("parameter")?.Value;
			string id = x.Attributes?.GetNamedItem("ID")?.Value;
			Irrational value = DeserializeIrrational(x, false);
			UpdateOrDefineVariable(name, superscript, subscript, parameter, id, value);
			ActionMaker(id).Invoke(s);
		}

		/*
		 * Returns the box's current value as a plain equation if it uses any defined
		 * variable, otherwise the box itself.
		 */
		public static MathValue StripVariables(MathValue box)
		{
			// Returns at the first defined ID the box uses, replacing the whole tree with an
			// equation of its current value; with an empty map the box comes back unchanged.
			foreach (KeyValuePair<string, VariableStruct> pair in _valueMap)
			{
				if (box.UsesVariable(pair.Key))
					return MathResult.IrrationalToEquation(box.Value, EquationDrawProps);
			}
			// No variables used.
			return box;
		}

		/*
		 * Lets Read rebuild only what Write stores: the number types and the lists of their
		 * terms and factors.
		 */
		private class IrrationalBinder : SerializationBinder
		{
			/// <summary>
			/// Keeps only the simple assembly name and resolves the type only from the number
			/// library, the core library or the assembly holding List&lt;&gt;. It then checks the
			/// element type of a List&lt;T&gt; or array, or else the type itself; anything
			/// unresolved, or whose element is neither primitive nor in the IrrationalNumber
			/// namespace, throws SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				string assembly = new System.Reflection.AssemblyName(assemblyName).Name;
				Type type = null;
				if (assembly == typeof(Irrational).Assembly.GetName().Name || assembly == "mscorlib" || assembly == typeof(List<>).Assembly.GetName().Name)
					type = Type.GetType(typeName + ", " + assemblyName);
				Type element = (type?.IsGenericType == true && type.GetGenericTypeDefinition() == typeof(List<>)) ? type.GetGenericArguments()[0] : type?.IsArray == true ? type.GetElementType() : type;
				if (element == null || !(element.IsPrimitive || element.Namespace == "IrrationalNumber"))
					throw new SerializationException("Unexpected type " + typeName);
				return type;
			}
		}
	}
}
