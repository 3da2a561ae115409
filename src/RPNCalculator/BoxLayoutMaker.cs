/*
 * Builds the calculator's tree of Box elements and its behaviors from a layout XmlDocument, and
 * wires them to one shared StackBox and MacroBox. Build fixes the order: styles are parsed into
 * DrawProps, the first element under /root/layout is turned recursively into boxes, saved state is
 * read, deferred button links to panels and foldaways are resolved, and /root/behavior elements
 * are compiled into delegates and attached to events. Colors, fonts, pens, brushes and styles are
 * cached by ID, and every element with an ID goes into one shared name table. Functions and
 * subroutines are cached on the stack so recursion resolves lazily. Several results land in static
 * StackBox, MacroBox and scale members, so they outlive one builder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Reflection;
using Android.Graphics;

namespace RPNCalculator
{
    /// <summary>
    /// Inherits XmlHelpers, whose attribute readers (AttributeToString, AttributeToInt,
    /// AttributeToFloat and others) and FindMatchingAppearanceNode are used unqualified throughout.
    /// The caches and the name table are never cleared, so a second Build call on the same instance
    /// finds every layout ID already registered and StoreNamedBox throws.
    /// </summary>
    public class BoxLayoutMaker : XmlHelpers
    {
        #region Construction
        /// <summary>
        /// Only stores its inputs; nothing is parsed until Build. The same stack and macro
        /// instances are returned for the stack and macro elements of the layout, and they receive
        /// every bound behavior.
        /// </summary>
        public BoxLayoutMaker(XmlDocument layout, XmlDocument state, StackBox stack, MacroBox macro)
        {
            _layout = layout;
            _state = state;
            _stack = stack;
            _macro = macro;
            // The field initializer has already created _namedBoxes, so the persist object is
            // handed that same dictionary while it is still empty. Build fills it with layout
            // boxes before _persist.Read runs.
            _persist = new BoxLayoutPersist(_namedBoxes);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Set by Build from the orientation attribute of the layout element.
        /// </summary>
        public bool Portrait { get; protected set; }
        /// <summary>
        /// Returns the root box. The order of steps matters. FindDrawProps looks names up in
        /// _styles, so styles come before layout. PostProcessPanelButtons and the behavior binders
        /// resolve ref names through _namedBoxes, so they must run after the whole layout tree has
        /// registered its IDs. A failure surfaces as an Exception whose message carries a chain of
        /// "from element(ID)" lines, added by the nested catch blocks as the error passes outward.
        /// </summary>
        public Box Build()
        {
            // Process styles independent of layout
            ProcessStyles();
            // Layout
            /////////
            XmlNode layoutNode = _layout.SelectSingleNode("/root/layout");
            // With portrait as the allowed default, Portrait is false only when orientation is
            // landscape.
            Portrait = (AttributeToString(layoutNode, "orientation", new string[] { "portrait", "landscape" }, "portrait") == "portrait");
            // RFU
            AttributeToInt(layoutNode, "numberFormat", 0, 0x0F0F, 0x080F);
            AttributeToString(layoutNode, "base", new string[] { "2", "10", "16" }, null);
            AttributeToString(layoutNode, "bits", new string[] { "8", "16", "32", "64" }, null);
            AttributeToString(layoutNode, "scientific", new string[] { "true", "false" }, null);
            // The XPath *[1] picks the first element child of layout, and any further siblings are
            // ignored. ProcessLayout recurses into the children of that element, and every element
            // with an ID is registered along the way.
            Box root = ProcessLayout(_layout.SelectSingleNode("/root/layout/*[1]"));
            // Read
            _persist.Read(_state);
            // Process deferred button assignments
            PostProcessPanelButtons();
            // Behavior
            ////////////
            ProcessBehavior();
            // Make sure stack styles are assigned (if unspecified in XML)
            if (StackBox.ConsoleDrawProps == null)
            {
                // This and the following fallbacks change only values still null. Because the
                // members are static, values set by ProcessStack, or by an earlier build, are
                // kept. Without either, the first entry of _styles is used, and First throws
                // InvalidOperationException when no style was defined. The props created from it
                // get a new Scale of their own.
                StackBox.ConsoleDrawProps = DrawProps.Create(_styles.First().Value);
                StackBox.ConsoleDrawProps.MatchScale = new Scale();
            }
            if (StackBox.EquationDrawProps == null)
            {
                // Equation and result text fall back to the console style, so all three render
                // alike when nothing else was given.
                StackBox.EquationDrawProps = StackBox.ConsoleDrawProps;
            }
            if (StackBox.ResultsDrawProps == null)
            {
                StackBox.ResultsDrawProps = StackBox.ConsoleDrawProps;
            }
            if (StackBox.HighlightBrush == null)
            {
                // The highlight and scroll bar fill fall back to the console foreground brush, and
                // the highlight and divider lines fall back to its foreground pen.
                StackBox.HighlightBrush = StackBox.ConsoleDrawProps.ForeBrush;
            }
            if (StackBox.HighlightPen == null)
            {
                StackBox.HighlightPen = StackBox.ConsoleDrawProps.ForePen;
            }
            if (StackBox.ScrollBarBrush == null)
            {
                StackBox.ScrollBarBrush = StackBox.ConsoleDrawProps.ForeBrush;
            }
            if (StackBox.DividerPen == null)
            {
                StackBox.DividerPen = StackBox.ConsoleDrawProps.ForePen;
            }
            // Finished
            ///////////
            return root;
        }
        /// <summary>
        /// Exposes the persist object built in the constructor. Build has already read the state
        /// document into it.
        /// </summary>
        public BoxLayoutPersist Persist { get { return _persist; } }
        #endregion
        #region Non-Public Methods
        /// <summary>
        /// The XPath union finds style elements carrying an ID directly under appearance, under one
        /// region, or under two nested regions; deeper regions are not searched. Each style is
        /// parsed by DrawPropsFromXml, which also builds any style it references and caches every
        /// result by ID in _drawProps.
        /// </summary>
        private void ProcessStyles()
        {
            // The query starts with /root, so it is evaluated from the document root whatever node
            // it is called on.
            foreach (XmlNode styleNode in _layout["root"].SelectNodes("/root/appearance/style[@ID]|/root/appearance/region/style[@ID]|/root/appearance/region/region/style[@ID]"))
            {
                // Keyed by the ID attribute. If two style nodes share an ID, DrawPropsFromXml
                // returns the cached result of the first for the second, so the entry keeps the
                // first definition.
                _styles[styleNode.Attributes?.GetNamedItem("ID")?.Value] = DrawPropsFromXml(styleNode);
            }
        }
        /// <summary>
        /// Resolves the style for a layout element by walking up the XML tree. The nearest element
        /// with a style attribute wins, so a button without one inherits the style of its enclosing
        /// array, panel or other container. The search throws when it reaches the root element or
        /// runs out of parents.
        /// </summary>
        private DrawProps FindDrawProps(XmlNode node)
        {
            if (node == null)
            {
                // No draw props found
                throw new Exception("Unable to find style");
            }
            if (node.Name == "root")
            {
                // No draw props found
                throw new Exception("Unable to find style");
            }
            // A style attribute naming an unknown style throws at once rather than continuing
            // upward to the ancestors.
            if (node.Attributes["style"] != null)
            {
                // Draw props specified
                if (_styles.ContainsKey(node.Attributes?.GetNamedItem("style")?.Value))
                {
                    return _styles[node.Attributes?.GetNamedItem("style")?.Value];
                }
                else
                {
                    throw new Exception("Unknown style " + node.Attributes?.GetNamedItem("style")?.Value);
                }
            }
            // Draw props not specified, look to ancestors
            return FindDrawProps(node.ParentNode);
        }

        /// <summary>
        /// Dispatches on the element name. The built-in kinds are matched first. Any other name is
        /// tried as a class in the RPNCalculator namespace and is accepted only when it derives
        /// from MathBox, so a math expression element can stand directly in the layout.
        /// </summary>
        private Box ProcessLayout(XmlNode node)
        {
            switch (node.Name)
            {
                case "label":
                    return ProcessLabel(node);
                case "button":
                    return ProcessButton(node);
                case "array":
                    return ProcessArray(node);
                case "panel":
                    return ProcessPanel(node);
                case "stack":
                    return ProcessStack(node);
                case "macro":
                    return ProcessMacro(node);
                case "foldaway":
                    return ProcessFoldaway(node);
            }
            // Type.GetType with a namespace-qualified name and no assembly name searches only the
            // calling assembly and the core library.
            Type type = Type.GetType("RPNCalculator." + node.Name);
            if (type != null)
            {
                if (typeof(MathBox).IsAssignableFrom(type))
                {
                    return ProcessMathBox(node, true);
                }
            }

            // Reached for names that are neither built-in kinds nor MathBox types. The ID, when
            // present, is added to help locate the element.
            throw new Exception("Unknown type " + node.Name + "(" + node?.Attributes?.GetNamedItem("ID")?.Value + ")");
        }

        /// <summary>
        /// Configures the one shared StackBox through its static properties and returns the
        /// instance passed to the constructor, so the layout gives placement and styling but never
        /// a second stack. Named brushes and pens come from the cache, or are parsed from the
        /// matching appearance node on first use. Errors are rethrown with a "from stack(ID)" line
        /// appended, which adds to the trail through the enclosing elements.
        /// </summary>
        private Box ProcessStack(XmlNode stack)
        {
            try
            {
                // Process extra attributes
                StackBox.EquationDrawProps = null;
                // The three style properties are cleared just before each is read. An absent
                // attribute therefore leaves null, which the ?? chain further down replaces with
                // the inherited style.
                string styleRef = AttributeToString(stack, "equationStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        StackBox.EquationDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style equationStyle(" + styleRef + ")");
                    }
                }
                StackBox.ResultsDrawProps = null;
                styleRef = AttributeToString(stack, "resultsStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        StackBox.ResultsDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style resultsStyle(" + styleRef + ")");
                    }
                }
                StackBox.ConsoleDrawProps = null;
                styleRef = AttributeToString(stack, "consoleStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        StackBox.ConsoleDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style consoleStyle(" + styleRef + ")");
                    }
                }
                // Unlike the three styles, the brush and pen properties are not cleared first.
                // When an attribute is absent they keep whatever value they already hold, and the
                // ?? defaults below change them only if that value is null.
                string highlightBrushRef = AttributeToString(stack, "highlightBrush");
                if (highlightBrushRef != null)
                {
                    if (_brushes.ContainsKey(highlightBrushRef))
                    {
                        StackBox.HighlightBrush = _brushes[highlightBrushRef];
                    }
                    else
                    {
                        // A name not yet in the brush cache is looked up among the appearance
                        // nodes and parsed. BoxBrushFromXml adds the result to _brushes when the
                        // node has an ID, so later references to it hit the cache.
                        XmlNode brushNode = FindMatchingAppearanceNode(stack, "brush", highlightBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush highlightBrush(" + highlightBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            StackBox.HighlightBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                string highlightPenRef = AttributeToString(stack, "highlightPen");
                if (highlightPenRef != null)
                {
                    if (_pens.ContainsKey(highlightPenRef))
                    {
                        StackBox.HighlightPen = _pens[highlightPenRef];
                    }
                    else
                    {
                        XmlNode penNode = FindMatchingAppearanceNode(stack, "pen", highlightPenRef);
                        if (penNode == null)
                        {
                            throw new Exception("Unknown pen highlightPen(" + highlightPenRef + ")");
                        }
                        else
                        {
                            // Redefine pen
                            StackBox.HighlightPen = BoxPenFromXml(penNode);
                        }
                    }
                }
                string dividerPenRef = AttributeToString(stack, "dividerPen");
                if (dividerPenRef != null)
                {
                    if (_pens.ContainsKey(dividerPenRef))
                    {
                        StackBox.DividerPen = _pens[dividerPenRef];
                    }
                    else
                    {
                        XmlNode penNode = FindMatchingAppearanceNode(stack, "pen", dividerPenRef);
                        if (penNode == null)
                        {
                            throw new Exception("Unknown pen dividerPen(" + dividerPenRef + ")");
                        }
                        else
                        {
                            // Redefine pen
                            StackBox.DividerPen = BoxPenFromXml(penNode);
                        }
                    }
                }
                string scrollBarBrushRef = AttributeToString(stack, "scrollbarBrush");
                if (scrollBarBrushRef != null)
                {
                    if (_brushes.ContainsKey(scrollBarBrushRef))
                    {
                        StackBox.ScrollBarBrush = _brushes[scrollBarBrushRef];
                    }
                    else
                    {
                        XmlNode brushNode = FindMatchingAppearanceNode(stack, "brush", scrollBarBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush scrollbarBrush(" + scrollBarBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            StackBox.ScrollBarBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                // Each suffix is optional, and each default begins with a space before the word.
                StackBox.ThousandSuffix = AttributeToString(stack, "thousandSuffix", " thousand");
                StackBox.MillionSuffix = AttributeToString(stack, "millionSuffix", " million");
                StackBox.BillionSuffix = AttributeToString(stack, "billionSuffix", " billion");
                StackBox.TrillionSuffix = AttributeToString(stack, "trillionSuffix", " trillion");
                StackBox.QuadrillionSuffix = AttributeToString(stack, "quadrillionSuffix", " quadrillion");
                StackBox.QuintillionSuffix = AttributeToString(stack, "quintillionSuffix", " quintillion");
                // draw is filled at most once. Worked case: equationStyle is set and the other two
                // are absent. The equation line keeps its style. The results line finds draw null
                // and evaluates draw = FindDrawProps(stack). The console line then reuses draw
                // without a second ancestor walk.
                DrawProps draw = null;
                StackBox.EquationDrawProps = StackBox.EquationDrawProps ?? draw ?? (draw = FindDrawProps(stack));
                StackBox.ResultsDrawProps = StackBox.ResultsDrawProps ?? draw ?? (draw = FindDrawProps(stack));
                StackBox.ConsoleDrawProps = StackBox.ConsoleDrawProps ?? draw ?? (draw = FindDrawProps(stack));
                // The remaining defaults come from the resolved styles: the pens and the scroll
                // bar from the console style, and the highlight brush from the equation style's
                // highlight brush.
                StackBox.HighlightPen = StackBox.HighlightPen ?? StackBox.ConsoleDrawProps.ForePen;
                StackBox.HighlightBrush = StackBox.HighlightBrush ?? StackBox.EquationDrawProps.HighlightBrush;
                StackBox.DividerPen = StackBox.DividerPen ?? StackBox.ConsoleDrawProps.ForePen;
                StackBox.ScrollBarBrush = StackBox.ScrollBarBrush ?? StackBox.ConsoleDrawProps.ForeBrush;
                EnsureChildCount(stack, 0);
                // Registering it under its ID lets behaviors with a ref find the stack.
                // StoreNamedBox rejects a second element that uses the same ID.
                Box result = _stack;
                StoreNamedBox(stack, result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom stack(" + stack?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Mirrors ProcessStack for the shared MacroBox. It handles three styles, four highlight
        /// brushes, an active highlight pen and a divider pen, each optional, and registers the
        /// result under its ID.
        /// </summary>
        private Box ProcessMacro(XmlNode macro)
        {
            try
            {
                // Process extra attributes
                MacroBox.EquationDrawProps = null;
                string styleRef = AttributeToString(macro, "equationStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        MacroBox.EquationDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style equationStyle(" + styleRef + ")");
                    }
                }
                MacroBox.ResultsDrawProps = null;
                styleRef = AttributeToString(macro, "resultsStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        MacroBox.ResultsDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style resultsStyle(" + styleRef + ")");
                    }
                }
                MacroBox.ConsoleDrawProps = null;
                styleRef = AttributeToString(macro, "consoleStyle");
                if (styleRef != null)
                {
                    if (_styles.ContainsKey(styleRef))
                    {
                        MacroBox.ConsoleDrawProps = _styles[styleRef];
                    }
                    else
                    {
                        throw new Exception("Unknown style consoleStyle(" + styleRef + ")");
                    }
                }
                // Each brush name resolves as in ProcessStack: cache first, then the matching
                // appearance node, otherwise an exception that names the attribute.
                string activeHighlightBrushRef = AttributeToString(macro, "activeHighlightBrush");
                if (activeHighlightBrushRef != null)
                {
                    if (_brushes.ContainsKey(activeHighlightBrushRef))
                    {
                        MacroBox.ActiveHighlightBrush = _brushes[activeHighlightBrushRef];
                    }
                    else
                    {
                        XmlNode brushNode = FindMatchingAppearanceNode(macro, "brush", activeHighlightBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush activeHighlightBrush(" + activeHighlightBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            MacroBox.ActiveHighlightBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                string matchingHighlightBrushRef = AttributeToString(macro, "matchingHighlightBrush");
                if (matchingHighlightBrushRef != null)
                {
                    if (_brushes.ContainsKey(matchingHighlightBrushRef))
                    {
                        MacroBox.MatchingHighlightBrush = _brushes[matchingHighlightBrushRef];
                    }
                    else
                    {
                        XmlNode brushNode = FindMatchingAppearanceNode(macro, "brush", matchingHighlightBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush matchingHighlightBrush(" + matchingHighlightBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            MacroBox.MatchingHighlightBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                string enabledHighlightBrushRef = AttributeToString(macro, "enabledHighlightBrush");
                if (enabledHighlightBrushRef != null)
                {
                    if (_brushes.ContainsKey(enabledHighlightBrushRef))
                    {
                        MacroBox.EnabledHighlightBrush = _brushes[enabledHighlightBrushRef];
                    }
                    else
                    {
                        XmlNode brushNode = FindMatchingAppearanceNode(macro, "brush", enabledHighlightBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush enabledHighlightBrush(" + enabledHighlightBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            MacroBox.EnabledHighlightBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                string disabledHighlightBrushRef = AttributeToString(macro, "disabledHighlightBrush");
                if (disabledHighlightBrushRef != null)
                {
                    if (_brushes.ContainsKey(disabledHighlightBrushRef))
                    {
                        MacroBox.DisabledHighlightBrush = _brushes[disabledHighlightBrushRef];
                    }
                    else
                    {
                        XmlNode brushNode = FindMatchingAppearanceNode(macro, "brush", disabledHighlightBrushRef);
                        if (brushNode == null)
                        {
                            throw new Exception("Unknown brush disabledHighlightBrush(" + disabledHighlightBrushRef + ")");
                        }
                        else
                        {
                            // Redefine brush
                            MacroBox.DisabledHighlightBrush = BoxBrushFromXml(brushNode);
                        }
                    }
                }
                string activeHighlightPenRef = AttributeToString(macro, "activeHighlightPen");
                if (activeHighlightPenRef != null)
                {
                    if (_pens.ContainsKey(activeHighlightPenRef))
                    {
                        MacroBox.ActiveHighlightPen = _pens[activeHighlightPenRef];
                    }
                    else
                    {
                        XmlNode penNode = FindMatchingAppearanceNode(macro, "pen", activeHighlightPenRef);
                        if (penNode == null)
                        {
                            throw new Exception("Unknown pen activeHighlightPen(" + activeHighlightPenRef + ")");
                        }
                        else
                        {
                            // Redefine pen
                            MacroBox.ActiveHighlightPen = BoxPenFromXml(penNode);
                        }
                    }
                }
                string dividerPenRef = AttributeToString(macro, "dividerPen");
                if (dividerPenRef != null)
                {
                    if (_pens.ContainsKey(dividerPenRef))
                    {
                        MacroBox.DividerPen = _pens[dividerPenRef];
                    }
                    else
                    {
                        XmlNode penNode = FindMatchingAppearanceNode(macro, "pen", dividerPenRef);
                        if (penNode == null)
                        {
                            throw new Exception("Unknown pen dividerPen(" + dividerPenRef + ")");
                        }
                        else
                        {
                            // Redefine pen
                            MacroBox.DividerPen = BoxPenFromXml(penNode);
                        }
                    }
                }
                // Same once-only ancestor lookup as in ProcessStack. The first missing style
                // triggers FindDrawProps, and later missing styles reuse that result.
                DrawProps draw = null;
                MacroBox.EquationDrawProps = MacroBox.EquationDrawProps ?? draw ?? (draw = FindDrawProps(macro));
                MacroBox.ResultsDrawProps = MacroBox.ResultsDrawProps ?? draw ?? (draw = FindDrawProps(macro));
                MacroBox.ConsoleDrawProps = MacroBox.ConsoleDrawProps ?? draw ?? (draw = FindDrawProps(macro));
                MacroBox.ActiveHighlightPen = MacroBox.ActiveHighlightPen ?? MacroBox.ConsoleDrawProps.ForePen;
                // All four highlight brushes default to the console style's background brush, and
                // both pens default to its foreground pen.
                MacroBox.ActiveHighlightBrush = MacroBox.ActiveHighlightBrush ?? MacroBox.ConsoleDrawProps.BackBrush;
                MacroBox.MatchingHighlightBrush = MacroBox.MatchingHighlightBrush ?? MacroBox.ConsoleDrawProps.BackBrush;
                MacroBox.EnabledHighlightBrush = MacroBox.EnabledHighlightBrush ?? MacroBox.ConsoleDrawProps.BackBrush;
                MacroBox.DisabledHighlightBrush = MacroBox.DisabledHighlightBrush ?? MacroBox.ConsoleDrawProps.BackBrush;
                MacroBox.DividerPen = MacroBox.DividerPen ?? MacroBox.ConsoleDrawProps.ForePen;
                EnsureChildCount(macro, 0);
                Box result = _macro;
                StoreNamedBox(macro, result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom stack(" + macro?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Builds a text label. With no child, the text comes either from the label, superscript,
        /// subscript and parameter attributes, or, when dynamic is set, from live stack content.
        /// With one child, that child is parsed as a math expression and shown instead. The style
        /// is always inherited through FindDrawProps, so a label anywhere under a styled container
        /// works without its own style attribute.
        /// </summary>
        private Box ProcessLabel(XmlNode label)
        {
            try
            {
                DrawProps draw = FindDrawProps(label);
                // Each axis accepts six spellings and defaults to fit.
                string horizontalAlignRef = AttributeToString(label, "horizontalAlignment", new string[] { "left", "center", "right", "fit", "leftFit", "rightFit" }, "fit");
                string verticalAlignRef = AttributeToString(label, "verticalAlignment", new string[] { "top", "center", "bottom", "fit", "topFit", "bottomFit" }, "fit");
                // Starting from Fit covers both the fit value and the default. The leftFit and
                // rightFit forms combine flags: leftFit yields Left | Fit.
                LabelBox.HorizontalAlignment horizontalAlign = LabelBox.HorizontalAlignment.Fit;
                if (horizontalAlignRef == "left") horizontalAlign = LabelBox.HorizontalAlignment.Left;
                if (horizontalAlignRef == "center") horizontalAlign = LabelBox.HorizontalAlignment.Center;
                if (horizontalAlignRef == "right") horizontalAlign = LabelBox.HorizontalAlignment.Right;
                if (horizontalAlignRef == "leftFit") horizontalAlign = LabelBox.HorizontalAlignment.Left | LabelBox.HorizontalAlignment.Fit;
                if (horizontalAlignRef == "rightFit") horizontalAlign = LabelBox.HorizontalAlignment.Right | LabelBox.HorizontalAlignment.Fit;
                LabelBox.VerticalAlignment verticalAlign = LabelBox.VerticalAlignment.Fit;
                if (verticalAlignRef == "top") verticalAlign = LabelBox.VerticalAlignment.Top;
                if (verticalAlignRef == "center") verticalAlign = LabelBox.VerticalAlignment.Center;
                if (verticalAlignRef == "bottom") verticalAlign = LabelBox.VerticalAlignment.Bottom;
                if (verticalAlignRef == "topFit") verticalAlign = LabelBox.VerticalAlignment.Top | LabelBox.VerticalAlignment.Fit;
                if (verticalAlignRef == "bottomFit") verticalAlign = LabelBox.VerticalAlignment.Bottom | LabelBox.VerticalAlignment.Fit;
                LabelBox result = null;
                EnsureChildCount(label, 0, 1);
                if (label.ChildNodes.Count == 0)
                {
                    // The dynamic values map stack positions to indices: X is 0, Y is 1, Z is 2
                    // and T is 3, each for equation or result text. ConsoleText follows the
                    // console line instead.
                    string dynamic = AttributeToString(label, "dynamic", new string[] { "ConsoleText", "EquationX", "ResultX", "EquationY", "ResultY", "EquationZ", "ResultZ", "EquationT", "ResultT" }, null);
                    if (dynamic == null)
                    {
                        string labelText = AttributeToString(label, "label", "");
                        string superscript = AttributeToString(label, "superscript", "");
                        string subscript = AttributeToString(label, "subscript", "");
                        string parameter = AttributeToString(label, "parameter", "");
                        // The plain constructor is used only when all three extra parts are empty.
                        // Any one of them selects the constructor that also lays out superscript,
                        // subscript and parameter.
                        if (superscript == "" && subscript == "" && parameter == "")
                        {
                            result = new LabelBox(labelText, horizontalAlign, verticalAlign, draw);
                        }
                        else
                        {
                            result = new LabelBox(labelText, superscript, subscript, parameter, horizontalAlign, verticalAlign, draw);
                        }
                    }
                    else if (dynamic == "ConsoleText")
                    {
                        result = new ConsoleLabelBox(horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "EquationX")
                    {
                        result = new EquationLabelBox(0, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "ResultX")
                    {
                        result = new ResultLabelBox(0, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "EquationY")
                    {
                        result = new EquationLabelBox(1, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "ResultY")
                    {
                        result = new ResultLabelBox(1, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "EquationZ")
                    {
                        result = new EquationLabelBox(2, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "ResultZ")
                    {
                        result = new ResultLabelBox(2, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "EquationT")
                    {
                        result = new EquationLabelBox(3, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else if (dynamic == "ResultT")
                    {
                        result = new ResultLabelBox(3, horizontalAlign, verticalAlign, _stack, draw);
                    }
                    else
                    {
                        // Guards the chain above against a dynamic value it does not handle. The
                        // error is wrapped with the label's ID.
                        throw new Exception("Unexpected error processing " + dynamic);
                    }
                }
                else if (label.ChildNodes.Count == 1)
                {
                    // The child is built with its ancestor style. The as cast yields null when the
                    // child box is not a MathValue.
                    MathValue child = ProcessMathBox(label.ChildNodes[0], true) as MathValue;
                    string superscript = AttributeToString(label, "superscript", "");
                    string subscript = AttributeToString(label, "subscript", "");
                    string parameter = AttributeToString(label, "parameter", "");
                    if (superscript == "" && subscript == "" && parameter == "")
                    {
                        result = new LabelBox(child, horizontalAlign, verticalAlign, draw);
                    }
                    else
                    {
                        result = new LabelBox(child, superscript, subscript, parameter, horizontalAlign, verticalAlign, draw);
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom label(" + label?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Builds a ButtonBox. It decides the button's face (an icon, text or a child box),
        /// attaches click and long-press handlers, and records links to panels and foldaways for
        /// later. Share and Backspace actions with no label and no child get drawn icons. Decimal
        /// actions get the current culture's decimal separator, such as a comma in many locales.
        /// Otherwise the label attributes or a single child element are used. Attributes for
        /// constants and variables add further Click handlers.
        /// </summary>
        private Box ProcessButton(XmlNode button)
        {
            try
            {
                DrawProps draw = FindDrawProps(button);
                ButtonBox result = null;
                EnsureChildCount(button, 0, 1);
                // Returns one of three things: a StackAction or MacroAction read by reflection
                // from a static field, an Action built from a function or subroutine, or null when
                // the attribute is absent.
                object action = AttributeToAction(button, "action", null);
                string label = AttributeToString(button, "label", "");
                // These are reference comparisons of an object against the static delegate fields.
                // They match because AttributeToAction returns the field's own value when the
                // attribute names that field.
                if ((action == StackBox.Share) && (label == "") && (button.ChildNodes.Count == 0))
                {
                    // Special rule: Share
                    result = new ButtonBox(new IconBox(BoxGraphics.DrawShareIcon, draw), draw, _stack, _macro);
                }
                else if ((action == StackBox.Backspace) && (label == "") && (button.ChildNodes.Count == 0))
                {
                    // Special rule: Backspace
                    result = new ButtonBox(new IconBox(BoxGraphics.DrawBackspaceIcon, draw), draw, _stack, _macro);
                }
                else if ((action == StackBox.Decimal) && (label == "") && (button.ChildNodes.Count == 0))
                {
                    // Special rule: Decimal point
                    result = new ButtonBox(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, draw, _stack, _macro);
                }
                else if ((action == MacroBox.Decimal) && (label == "") && (button.ChildNodes.Count == 0))
                {
                    // Special rule: Decimal point
                    result = new ButtonBox(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, draw, _stack, _macro);
                }
                else if (button.ChildNodes.Count == 0)
                {
                    // When no special rule applies and there is no child, the text comes from
                    // label plus the optional superscript, subscript and parameter.
                    string superscript = AttributeToString(button, "superscript", "");
                    string subscript = AttributeToString(button, "subscript", "");
                    string parameter = AttributeToString(button, "parameter", "");
                    if (superscript == "" && subscript == "" && parameter == "")
                    {
                        result = new ButtonBox(label, draw, _stack, _macro);
                    }
                    else
                    {
                        result = new ButtonBox(label, superscript, subscript, parameter, draw, _stack, _macro);
                    }
                }
                else if (button.ChildNodes.Count == 1)
                {
                    // The child goes through the general ProcessLayout, so any layout kind can
                    // serve as the face. Only a MathValue child can take the extra superscript,
                    // subscript or parameter, by being wrapped in a LabelBox with fit alignment.
                    Box child = ProcessLayout(button.ChildNodes[0]);
                    string superscript = AttributeToString(button, "superscript", "");
                    string subscript = AttributeToString(button, "subscript", "");
                    string parameter = AttributeToString(button, "parameter", "");
                    if (child is MathValue)
                    {
                        if (superscript != "" || subscript != "" || parameter != "")
                        {
                            child = new LabelBox(child as MathValue, superscript, subscript, parameter, LabelBox.HorizontalAlignment.Fit, LabelBox.VerticalAlignment.Fit, draw);
                        }
                    }
                    result = new ButtonBox(child, draw, _stack, _macro);
                }
                // The handler type decides the event. Stack actions go to Click_Stack, macro
                // actions go to Click_Macro, and function or subroutine delegates go to the plain
                // Click event. The same rule applies to the long-press handler below.
                if (action != null)
                {
                    if (action is StackBox.StackAction)
                    {
                        result.Click_Stack += (StackBox.StackAction)action;
                    }
                    else if (action is MacroBox.MacroAction)
                    {
                        result.Click_Macro += (MacroBox.MacroAction)action;
                    }
                    else if (action is Action)
                    {
                        result.Click += (Action)action;
                    }
                }
                object longPressAction = AttributeToAction(button, "longPressAction", null);
                if (longPressAction != null)
                {
                    if (longPressAction is StackBox.StackAction)
                    {
                        result.LongPress_Stack += (StackBox.StackAction)longPressAction;
                    }
                    else if (longPressAction is MacroBox.MacroAction)
                    {
                        result.LongPress_Macro += (MacroBox.MacroAction)longPressAction;
                    }
                    else if (longPressAction is Action)
                    {
                        result.LongPress += (Action)longPressAction;
                    }
                }
                // By default, button flags are enabled, no long press while disabled, and no page
                // foldover.
                result.Enabled = (AttributeToString(button, "enabled", new string[] { "true", "false" }, "true") == "true");
                result.EnableLongPressWhileDisabled = (AttributeToString(button, "enableLongPressWhileDisabled", new string[] { "true", "false" }, "false") == "true");
                result.PageFoldover = (AttributeToString(button, "pageFoldover", new string[] { "true", "false" }, "false") == "true");
                bool processed = false;
                // The inequality acts as an exclusive-or on presence. One of onPanel and
                // activatePane without the other is an error; both or neither pass.
                if ((button.Attributes["onPanel"] == null) != (button.Attributes["activatePane"] == null))
                {
                    // X-OR mismatch
                    throw new Exception("activatePane / onPanel attributes must be paired");
                }
                // The target panel may be defined later in the document and not yet be in
                // _namedBoxes. The button and its node are therefore parked until
                // PostProcessPanelButtons runs after the whole tree is built.
                if (button.Attributes["onPanel"] != null && button.Attributes["activatePane"] != null && !processed)
                {
                    // Defer assignment to PostProcessPanelButtons()
                    _postProcessPanelButtons.Add(result, button);
                    processed = true;
                }
                // onFoldaway counts one, and each pane operation counts one. The counts match only
                // when onFoldaway appears with exactly one of the five operations, or when all six
                // are absent. Worked case: onFoldaway with expandPane and togglePane gives 1
                // against 2 and throws.
                int onSomething = 0;
                int thingToDo = 0;
                if (button.Attributes["onFoldaway"] != null) onSomething++;
                if (button.Attributes["expandPane"] != null) thingToDo++;
                if (button.Attributes["collapsePane"] != null) thingToDo++;
                if (button.Attributes["togglePane"] != null) thingToDo++;
                if (button.Attributes["soloPane"] != null) thingToDo++;
                if (button.Attributes["toggleSoloPane"] != null) thingToDo++;
                if (onSomething != thingToDo)
                {
                    // X-OR mismatch
                    throw new Exception("onFoldaway must be paired with {expandPane | collapsePane | togglePane | soloPane | toggleSoloPane}");
                }
                // processed keeps a button that has both onPanel and onFoldaway from being added
                // twice, which Dictionary.Add would reject with an ArgumentException.
                // PostProcessPanelButtons handles both attributes from the one entry.
                if (onSomething > 0 && !processed)
                {
                    // Defer assignment to PostProcessPanelButtons()
                    _postProcessPanelButtons.Add(result, button);
                    processed = true;
                }
                // Stored before the constant and variable handlers are attached. Those handlers
                // resolve their definitions now and may add entries to _namedBoxes or to the
                // variable registry.
                StoreNamedBox(button, result);
                // Special rule: constants
                string constant_push = AttributeToString(button, "constant_push", (string)null);
                // Each of the following attributes names an ID under /root/values. The handler is
                // resolved while the button is built and added to Click, so a bad ID fails the
                // build rather than a later click.
                if (constant_push != null)
                {
                    result.Click += ConstantPush(constant_push, button.OwnerDocument);
                }
                string constant_multiply = AttributeToString(button, "constant_multiply", (string)null);
                if (constant_multiply != null)
                {
                    result.Click += ConstantMultiply(constant_multiply, button.OwnerDocument);
                }
                string constant_inverse = AttributeToString(button, "constant_inverse", (string)null);
                if (constant_inverse != null)
                {
                    result.Click += ConstantInverse(constant_inverse, button.OwnerDocument);
                }
                // Special rule: variables
                string variable_push = AttributeToString(button, "variable_push", (string)null);
                if (variable_push != null)
                {
                    result.Click += VariablePush(variable_push, button.OwnerDocument);
                }
                string variable_store = AttributeToString(button, "variable_store", (string)null);
                if (variable_store != null)
                {
                    result.Click += VariableStore(variable_store, button.OwnerDocument);
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom button(" + button?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }
        /// <summary>
        /// Runs once per Build, after the whole layout has registered its IDs. A parked button's
        /// onPanel target must be a PanelBox containing the named pane. Its onFoldaway target must
        /// be a FoldawayBox containing the pane named by each operation attribute present. A
        /// missing or wrongly typed target throws with the button's ID, and each valid link adds a
        /// Click_Stack handler.
        /// </summary>
        private void PostProcessPanelButtons()
        {
            foreach (KeyValuePair<ButtonBox, XmlNode> button in _postProcessPanelButtons)
            {
                try
                {
                    if (button.Value.Attributes["onPanel"] != null)
                    {
                        if (!_namedBoxes.ContainsKey(button.Value.Attributes?.GetNamedItem("onPanel")?.Value))
                        {
                            throw new Exception("Unresolved reference " + button.Value.Attributes?.GetNamedItem("onPanel")?.Value);
                        }
                        PanelBox panel = _namedBoxes[button.Value.Attributes?.GetNamedItem("onPanel")?.Value] as PanelBox;
                        if (panel == null)
                        {
                            throw new Exception(button.Value.Attributes?.GetNamedItem("onPanel")?.Value + " is not a panel");
                        }
                        if (!panel.HasPane(button.Value.Attributes?.GetNamedItem("activatePane")?.Value))
                        {
                            throw new Exception(button.Value.Attributes?.GetNamedItem("onPanel")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("activatePane")?.Value);
                        }
                        // The lambda captures the loop variable. Since C# 5 each foreach iteration
                        // has its own variable, so every button keeps its own node. The pane name
                        // is read from that node again at click time.
                        button.Key.Click_Stack += (StackBox s) => panel.Activate(button.Value.Attributes?.GetNamedItem("activatePane")?.Value);
                    }
                    if (button.Value.Attributes["onFoldaway"] != null)
                    {
                        if (!_namedBoxes.ContainsKey(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value))
                        {
                            throw new Exception("Unresolved reference " + button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value);
                        }
                        FoldawayBox foldaway = _namedBoxes[button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value] as FoldawayBox;
                        if (foldaway == null)
                        {
                            throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " is not a foldaway");
                        }
                        // ProcessButton lets only one operation through together with onFoldaway,
                        // but here each attribute present is checked and wired on its own.
                        if (button.Value.Attributes["expandPane"] != null)
                        {
                            if (!foldaway.HasPane(button.Value.Attributes?.GetNamedItem("expandPane")?.Value))
                            {
                                throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("expandPane")?.Value);
                            }
                            button.Key.Click_Stack += (StackBox s) => foldaway.ExpandPane(button.Value.Attributes?.GetNamedItem("expandPane")?.Value);
                        }
                        if (button.Value.Attributes["collapsePane"] != null)
                        {
                            if (!foldaway.HasPane(button.Value.Attributes?.GetNamedItem("collapsePane")?.Value))
                            {
                                throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("collapsePane")?.Value);
                            }
                            button.Key.Click_Stack += (StackBox s) => foldaway.CollapsePane(button.Value.Attributes?.GetNamedItem("collapsePane")?.Value);
                        }
                        if (button.Value.Attributes["togglePane"] != null)
                        {
                            if (!foldaway.HasPane(button.Value.Attributes?.GetNamedItem("togglePane")?.Value))
                            {
                                throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("togglePane")?.Value);
                            }
                            button.Key.Click_Stack += (StackBox s) => foldaway.TogglePane(button.Value.Attributes?.GetNamedItem("togglePane")?.Value);
                        }
                        if (button.Value.Attributes["soloPane"] != null)
                        {
                            if (!foldaway.HasPane(button.Value.Attributes?.GetNamedItem("soloPane")?.Value))
                            {
                                throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("soloPane")?.Value);
                            }
                            // soloPane maps to ExpandSolo and toggleSoloPane maps to ToggleSolo.
                            // The other three operations call the foldaway method of the same
                            // name.
                            button.Key.Click_Stack += (StackBox s) => foldaway.ExpandSolo(button.Value.Attributes?.GetNamedItem("soloPane")?.Value);
                        }
                        if (button.Value.Attributes["toggleSoloPane"] != null)
                        {
                            if (!foldaway.HasPane(button.Value.Attributes?.GetNamedItem("toggleSoloPane")?.Value))
                            {
                                throw new Exception(button.Value.Attributes?.GetNamedItem("onFoldaway")?.Value + " does not contain pane " + button.Value.Attributes?.GetNamedItem("toggleSoloPane")?.Value);
                            }
                            button.Key.Click_Stack += (StackBox s) => foldaway.ToggleSolo(button.Value.Attributes?.GetNamedItem("toggleSoloPane")?.Value);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "\n\tfrom button(" + button.Value?.Attributes?.GetNamedItem("ID")?.Value + ")");
                }
            }
        }

        /// <summary>
        /// Builds a horizontal or vertical row of child boxes, each taking a fraction of the space.
        /// Worked case: three children with sizes 0.5, absent and absent give specifiedSize 0.5 and
        /// two automatic items. Each automatic item then gets (1 - 0.5) / 2 = 0.25.
        /// </summary>
        private Box ProcessArray(XmlNode array)
        {
            try
            {
                Box result = null;
                if (array.ChildNodes.Count < 1)
                {
                    throw new Exception("array must have at least one child");
                }
                List<Box> items = new List<Box>();
                List<float> sizes = new List<float>();
                float specifiedSize = 0;
                int autoHeightItems = 0;
                foreach (XmlNode item in array.ChildNodes)
                {
                    items.Add(ProcessLayout(item));
                    // Explicit sizes lie between 0 and 1. The -1 default marks an item without a
                    // size, and the negative value makes it count as automatic.
                    float size = AttributeToFloat(item, "size", 0, 1, -1);
                    sizes.Add(size);
                    if (size >= 0) specifiedSize += size; else autoHeightItems++;
                }
                // Explicit sizes may not exceed 1 in total. When automatic items are present they
                // share whatever is left; if the explicit sizes already reach 1, each automatic
                // item gets 0.
                if (specifiedSize > 1) throw new Exception("Total size must add to 1");
                // Without any automatic item, the explicit sizes must total exactly 1. For
                // example, sizes 0.5 and 0.4 alone throw.
                if (autoHeightItems > 0)
                {
                    for (int i = 0; i < sizes.Count; i++)
                    {
                        if (sizes[i] < 0)
                        {
                            sizes[i] = (1 - specifiedSize) / autoHeightItems;
                        }
                    }
                }
                else if (specifiedSize < 1) throw new Exception("Total size must add to 1");
                // Any alignment other than horizontal builds a vertical array.
                if (AttributeToString(array, "alignment", new string[] { "horizontal", "vertical" }) == "horizontal")
                {
                    result = new HorizontalArrayBox(items.ToArray(), sizes.ToArray());
                }
                else
                {
                    result = new VerticalArrayBox(items.ToArray(), sizes.ToArray());
                }
                StoreNamedBox(array, result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom array(" + array?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Builds a PanelBox whose panes are the child elements in document order. Each pane is
        /// named by its ID, or by an empty string when it has none. These names are what HasPane
        /// and Activate look up for onPanel buttons and panel behaviors, so a pane that must be
        /// targeted needs an ID.
        /// </summary>
        private Box ProcessPanel(XmlNode panel)
        {
            try
            {
                PanelBox result = null;
                List<Box> items = new List<Box>();
                List<string> names = new List<string>();
                foreach (XmlNode item in panel.ChildNodes)
                {
                    items.Add(ProcessLayout(item));
                    // The name is read from the ID attribute of the child element, the same
                    // attribute StoreNamedBox registers the child under.
                    names.Add(item.Attributes?.GetNamedItem("ID")?.Value ?? "");
                }
                // The count is checked only after the children are built, so an error inside a
                // child is reported first.
                if (items.Count < 1)
                {
                    throw new Exception("panel must contain at least one pane");
                }
                result = new PanelBox(items.ToArray(), names.ToArray());
                StoreNamedBox(panel, result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom panel(" + panel?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Builds a foldaway from its child elements, with four lists kept index-aligned. The first
        /// child is a fixed pane: always expanded, max size 0, no size allowed. Later children are
        /// expandable panes with a required size and an initial expanded state. alignment picks the
        /// subclass, and any value other than top, left or right builds FoldawayBottomBox.
        /// stacking="true" sets Stacking.
        /// </summary>
        private Box ProcessFoldaway(XmlNode foldaway)
        {
            try
            {
                FoldawayBox result = null;
                List<Box> items = new List<Box>();
                List<float> maxSizes = new List<float>();
                List<string> names = new List<string>();
                List<bool> expanded = new List<bool>();
                if (foldaway.ChildNodes.Count < 1)
                {
                    throw new Exception("foldaway must contain at least one pane");
                }
                // First item is non-expandable, always expanded
                if (foldaway.ChildNodes[0].Attributes["size"] != null)
                {
                    throw new Exception("Fixed pane in foldaway cannot have a defined size");
                }
                items.Add(ProcessLayout(foldaway.ChildNodes[0]));
                names.Add(foldaway.ChildNodes[0].Attributes?.GetNamedItem("ID")?.Value ?? "");
                maxSizes.Add(0);
                expanded.Add(true); // Always expanded
                // Subsequent items are expandable, use "expanded" attribute to determine initial state
                for (int i = 1; i < foldaway.ChildNodes.Count; i++)
                {
                    if (foldaway.ChildNodes[i].Attributes["size"] == null)
                    {
                        throw new Exception("Expandable panes in foldaway must have a defined size");
                    }
                    // size, between 0 and 1, becomes the pane's maximum size. It is read before
                    // the pane itself is built.
                    float size = AttributeToFloat(foldaway.ChildNodes[i], "size", 0, 1);
                    items.Add(ProcessLayout(foldaway.ChildNodes[i]));
                    names.Add(foldaway.ChildNodes[i].Attributes?.GetNamedItem("ID")?.Value ?? "");
                    maxSizes.Add(size);
                    // expanded sets only the initial state. It defaults to false, so expandable
                    // panes start collapsed.
                    string e = AttributeToString(foldaway.ChildNodes[i], "expanded", new string[] { "true", "false" }, "false");
                    expanded.Add(e == "true");
                }
                // Create foldaway box based on alignment
                string alignment = AttributeToString(foldaway, "alignment", new string[] { "top", "bottom", "left", "right" });
                if (alignment == "top") result = new FoldawayTopBox(items.ToArray(), maxSizes.ToArray(), names.ToArray(), expanded.ToArray());
                else if (alignment == "left") result = new FoldawayLeftBox(items.ToArray(), maxSizes.ToArray(), names.ToArray(), expanded.ToArray());
                else if (alignment == "right") result = new FoldawayRightBox(items.ToArray(), maxSizes.ToArray(), names.ToArray(), expanded.ToArray());
                else result = new FoldawayBottomBox(items.ToArray(), maxSizes.ToArray(), names.ToArray(), expanded.ToArray());
                // See if we are stacking
                if (AttributeToString(foldaway, "stacking", new string[] { "true", "false" }, "false") == "true")
                {
                    result.Stacking = true;
                }
                StoreNamedBox(foldaway, result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom foldaway(" + foldaway?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Deserializes a math expression element into a box and registers it by ID. With
        /// requireDrawProps the style comes from the nearest styled ancestor; otherwise the static
        /// equation style is used. Both calls in this class pass true.
        /// </summary>
        private Box ProcessMathBox(XmlNode mathBox, bool requireDrawProps)
        {
            DrawProps draw = requireDrawProps ? FindDrawProps(mathBox) : StackBox.EquationDrawProps;
            Box result = XmlHelpers.DeserializeMathBox(mathBox, draw, false);
            StoreNamedBox(mathBox, result);
            return result;
        }

        /// <summary>
        /// Each element found by the XPath union is an event: a child of behavior, of one region,
        /// or of two nested regions. Region elements themselves are skipped at the first two
        /// levels. The event's children are actions, compiled in document order by
        /// ProcessActionBehavior and bound together. An error gains a "from event NAME" line.
        /// </summary>
        private void ProcessBehavior()
        {
            foreach (XmlNode behavior in _layout["root"].SelectNodes("/root/behavior/*[not(self::region)]|/root/behavior/region/*[not(self::region)]|/root/behavior/region/region/*"))
            {
                try
                {
                    List<Action> actionList = new List<Action>();
                    foreach (XmlNode action in behavior.ChildNodes)
                    {
                        actionList.Add(ProcessActionBehavior(action));
                    }
                    BindActions(behavior, actionList.ToArray());
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "\n\tfrom event " + behavior.Name);
                }
            }
        }

        /// <summary>
        /// Maps the event element's name to a StackBox, MacroBox, console or box event. Each action
        /// is subscribed separately, so a multicast event calls them in document order. The button,
        /// panel and foldaway events name a box through ref and go to dedicated binders. Any other
        /// name throws.
        /// </summary>
        private void BindActions(XmlNode eventNode, Action[] actions)
        {
            string eventName = eventNode.Name;
            switch (eventName)
            {
                case "ConsoleNoDecimal":
                    foreach (Action action in actions) _stack.Console.ConsoleNoDecimal += action;
                    break;
                case "ConsoleHasDecimal":
                    foreach (Action action in actions) _stack.Console.ConsoleHasDecimal += action;
                    break;
                case "ConsoleHasEE":
                    foreach (Action action in actions) _stack.Console.ConsoleHasEE += action;
                    break;
                case "ConsoleHasText":
                    foreach (Action action in actions) _stack.Console.ConsoleHasText += action;
                    break;
                case "ConsoleNoText":
                    foreach (Action action in actions) _stack.Console.ConsoleNoText += action;
                    break;
                case "StackSelected":
                    foreach (Action action in actions) _stack.StackSelected += action;
                    break;
                case "StackNoSelect":
                    foreach (Action action in actions) _stack.StackNoSelect += action;
                    break;
                case "BaseScientific":
                    foreach (Action action in actions) _stack.BaseScientific += action;
                    break;
                case "BaseInteger":
                    foreach (Action action in actions) _stack.BaseInteger += action;
                    break;
                case "BaseBin":
                    foreach (Action action in actions) _stack.BaseBin += action;
                    break;
                case "BaseDec":
                    foreach (Action action in actions) _stack.BaseDec += action;
                    break;
                case "BaseHex":
                    foreach (Action action in actions) _stack.BaseHex += action;
                    break;
                case "BaseBool":
                    foreach (Action action in actions) _stack.BaseBool += action;
                    break;
                case "BaseByte":
                    foreach (Action action in actions) _stack.BaseByte += action;
                    break;
                case "BaseWord":
                    foreach (Action action in actions) _stack.BaseWord += action;
                    break;
                case "BaseDword":
                    foreach (Action action in actions) _stack.BaseDword += action;
                    break;
                case "BaseQword":
                    foreach (Action action in actions) _stack.BaseQword += action;
                    break;
                case "BaseChanged":
                    foreach (Action action in actions) _stack.BaseChanged += action;
                    break;
                // The StackChanged element binds to the stack's Changed event.
                case "StackChanged":
                    foreach (Action action in actions) _stack.Changed += action;
                    break;
                case "DispFix":
                    foreach (Action action in actions) _stack.DispFix += action;
                    break;
                case "DispFloat":
                    foreach (Action action in actions) _stack.DispFloat += action;
                    break;
                case "DispSci":
                    foreach (Action action in actions) _stack.DispSci += action;
                    break;
                case "DispEng":
                    foreach (Action action in actions) _stack.DispEng += action;
                    break;
                case "DispAuto":
                    foreach (Action action in actions) _stack.DispAuto += action;
                    break;
                case "DispPerfect":
                    foreach (Action action in actions) _stack.DispPerfect += action;
                    break;
                case "DispApprox":
                    foreach (Action action in actions) _stack.DispApprox += action;
                    break;
                case "DispSigFig0":
                    foreach (Action action in actions) _stack.DispSigFig0 += action;
                    break;
                case "DispSigFig1":
                    foreach (Action action in actions) _stack.DispSigFig1 += action;
                    break;
                case "DispSigFig2":
                    foreach (Action action in actions) _stack.DispSigFig2 += action;
                    break;
                case "DispSigFig3":
                    foreach (Action action in actions) _stack.DispSigFig3 += action;
                    break;
                case "DispSigFig4":
                    foreach (Action action in actions) _stack.DispSigFig4 += action;
                    break;
                case "DispSigFig5":
                    foreach (Action action in actions) _stack.DispSigFig5 += action;
                    break;
                case "DispSigFig6":
                    foreach (Action action in actions) _stack.DispSigFig6 += action;
                    break;
                case "DispSigFig7":
                    foreach (Action action in actions) _stack.DispSigFig7 += action;
                    break;
                case "DispSigFig8":
                    foreach (Action action in actions) _stack.DispSigFig8 += action;
                    break;
                case "DispSigFig9":
                    foreach (Action action in actions) _stack.DispSigFig9 += action;
                    break;
                case "DispSigFig10":
                    foreach (Action action in actions) _stack.DispSigFig10 += action;
                    break;
                case "DispSigFig11":
                    foreach (Action action in actions) _stack.DispSigFig11 += action;
                    break;
                case "DispSigFig12":
                    foreach (Action action in actions) _stack.DispSigFig12 += action;
                    break;
                case "DispSigFig13":
                    foreach (Action action in actions) _stack.DispSigFig13 += action;
                    break;
                case "DispSigFig14":
                    foreach (Action action in actions) _stack.DispSigFig14 += action;
                    break;
                case "DispSigFig15":
                    foreach (Action action in actions) _stack.DispSigFig15 += action;
                    break;
                case "DispChanged":
                    foreach (Action action in actions) _stack.DispChanged += action;
                    break;
                case "StatsAvailable":
                    foreach (Action action in actions) _stack.StatsAvailable += action;
                    break;
                case "StatsUnavailable":
                    foreach (Action action in actions) _stack.StatsUnavailable += action;
                    break;
                // From here on the macro events bind directly on the macro box.
                case "MacroScientific":
                    foreach (Action action in actions) _macro.MacroScientific += action;
                    break;
                case "MacroInteger":
                    foreach (Action action in actions) _macro.MacroInteger += action;
                    break;
                case "MacroHex":
                    foreach (Action action in actions) _macro.MacroHex += action;
                    break;
                case "MacroDec":
                    foreach (Action action in actions) _macro.MacroDec += action;
                    break;
                case "MacroBin":
                    foreach (Action action in actions) _macro.MacroBin += action;
                    break;
                case "MacroBool":
                    foreach (Action action in actions) _macro.MacroBool += action;
                    break;
                case "MacroByte":
                    foreach (Action action in actions) _macro.MacroByte += action;
                    break;
                case "MacroWord":
                    foreach (Action action in actions) _macro.MacroWord += action;
                    break;
                case "MacroDword":
                    foreach (Action action in actions) _macro.MacroDword += action;
                    break;
                case "MacroQword":
                    foreach (Action action in actions) _macro.MacroQword += action;
                    break;
                case "EnterMacroMode":
                    foreach (Action action in actions) _macro.EnterMacroMode += action;
                    break;
                case "ExitMacroMode":
                    foreach (Action action in actions) _macro.ExitMacroMode += action;
                    break;
                // The three Macro console events bind to the macro box's own console, not to the
                // stack console.
                case "MacroNoDecimal":
                    foreach (Action action in actions) _macro.Console.ConsoleNoDecimal += action;
                    break;
                case "MacroHasDecimal":
                    foreach (Action action in actions) _macro.Console.ConsoleHasDecimal += action;
                    break;
                case "MacroHasEE":
                    foreach (Action action in actions) _macro.Console.ConsoleHasEE += action;
                    break;
                case "SplitAvailable":
                    foreach (Action action in actions) _macro.SplitAvailable += action;
                    break;
                case "SplitUnavailable":
                    foreach (Action action in actions) _macro.SplitUnavailable += action;
                    break;
                case "ZoomAvailable":
                    foreach (Action action in actions) _macro.ZoomAvailable += action;
                    break;
                case "ZoomUnavailable":
                    foreach (Action action in actions) _macro.ZoomUnavailable += action;
                    break;
                // These three names are also action names. As event elements here, they bind to
                // events of the box named by ref.
                case "button":
                    BindButtonAction(eventNode, actions);
                    break;
                case "panel":
                    BindPanelAction(eventNode, actions);
                    break;
                case "foldaway":
                    BindFoldawayAction(eventNode, actions);
                    break;
                default:
                    // The message quotes the unknown name, and ProcessBehavior's wrapper then adds
                    // the event name again.
                    throw new Exception("Expected a valid event.  Received '" + eventName + "'");
            }
        }

        /// <summary>
        /// Resolves ref to a registered ButtonBox and subscribes every action to the chosen event.
        /// </summary>
        private void BindButtonAction(XmlNode eventNode, Action[] actions)
        {
            string boxName = AttributeToString(eventNode, "ref");
            if (!_namedBoxes.ContainsKey(boxName))
            {
                throw new Exception("Unresolved reference " + boxName);
            }
            ButtonBox box = _namedBoxes[boxName] as ButtonBox;
            if (box == null)
            {
                throw new Exception(boxName + " is not a button");
            }
            // The list limits event to five names. click and longPress map to Click and LongPress;
            // enabled, disabled and enableChanged map to OnEnabled, OnDisabled and
            // OnEnableChanged.
            string eventName = AttributeToString(eventNode, "event", new string[] { "click", "longPress", "enabled", "disabled", "enableChanged" });
            switch (eventName)
            {
                case "click":
                    foreach (Action action in actions)
                    {
                        box.Click += action;
                    }
                    break;
                case "longPress":
                    foreach (Action action in actions)
                    {
                        box.LongPress += action;
                    }
                    break;
                case "enabled":
                    foreach (Action action in actions)
                    {
                        box.OnEnabled += action;
                    }
                    break;
                case "disabled":
                    foreach (Action action in actions)
                    {
                        box.OnDisabled += action;
                    }
                    break;
                case "enableChanged":
                    foreach (Action action in actions)
                    {
                        box.OnEnableChanged += action;
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves ref to a registered PanelBox. activated and deactivated need a pane attribute
        /// naming an existing pane, and each action is wrapped so it runs only when the event
        /// reports that pane name. changed and nochange take no pane and subscribe the actions
        /// directly.
        /// </summary>
        private void BindPanelAction(XmlNode eventNode, Action[] actions)
        {
            string boxName = AttributeToString(eventNode, "ref");
            if (!_namedBoxes.ContainsKey(boxName))
            {
                throw new Exception("Unresolved reference " + boxName);
            }
            PanelBox box = _namedBoxes[boxName] as PanelBox;
            if (box == null)
            {
                throw new Exception(boxName + " is not a panel");
            }
            string eventName = AttributeToString(eventNode, "event", new string[] { "changed", "nochange", "activated", "deactivated" });
            if (eventName == "activated" || eventName == "deactivated")
            {
                // Need "pane" attribute
                string pane = AttributeToString(eventNode, "pane");
                if (!box.HasPane(pane))
                {
                    throw new Exception("Unresolved reference " + pane);
                }
                switch (eventName)
                {
                    case "activated":
                        foreach (Action action in actions)
                        {
                            // Each wrapper captures its own action, since C# 5 gives every foreach
                            // iteration a fresh variable, and all the wrappers compare against the
                            // same pane.
                            box.Activated += (string s) => { if (s == pane) action(); };
                        }
                        break;
                    case "deactivated":
                        foreach (Action action in actions)
                        {
                            box.Deactivated += (string s) => { if (s == pane) action(); };
                        }
                        break;
                }
            }
            else
            {
                // No "pane" attribute
                switch (eventName)
                {
                    case "changed":
                        foreach (Action action in actions)
                        {
                            box.Changed += action;
                        }
                        break;
                    case "nochange":
                        foreach (Action action in actions)
                        {
                            box.NoChange += action;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Like BindPanelAction, except that pane is optional. Without a pane, the actions run for
        /// every pane the event reports; with one, only for that pane. A pane name the foldaway
        /// does not have throws at build time.
        /// </summary>
        private void BindFoldawayAction(XmlNode eventNode, Action[] actions)
        {
            string boxName = AttributeToString(eventNode, "ref");
            if (!_namedBoxes.ContainsKey(boxName))
            {
                throw new Exception("Unresolved reference " + boxName);
            }
            FoldawayBox box = _namedBoxes[boxName] as FoldawayBox;
            if (box == null)
            {
                throw new Exception(boxName + " is not a foldaway");
            }
            string pane = AttributeToString(eventNode, "pane", (string)null);
            if (pane != null && !box.HasPane(pane))
            {
                throw new Exception("Unresolved reference " + pane);
            }
            string eventName = AttributeToString(eventNode, "event", new string[] { "expanded", "collapsed", "expandChanged" });
            switch (eventName)
            {
                case "expanded":
                    if (pane == null)
                    {
                        foreach (Action action in actions)
                        {
                            // Without a pane, the reported name is ignored.
                            box.Expanded += (string s) => { action(); };
                        }
                    }
                    else
                    {
                        foreach (Action action in actions)
                        {
                            box.Expanded += (string s) => { if (s == pane) action(); };
                        }
                    }
                    break;
                case "collapsed":
                    if (pane == null)
                    {
                        foreach (Action action in actions)
                        {
                            box.Collapsed += (string s) => { action(); };
                        }
                    }
                    else
                    {
                        foreach (Action action in actions)
                        {
                            box.Collapsed += (string s) => { if (s == pane) action(); };
                        }
                    }
                    break;
                case "expandChanged":
                    if (pane == null)
                    {
                        foreach (Action action in actions)
                        {
                            box.ExpandChanged += (string s) => { action(); };
                        }
                    }
                    else
                    {
                        foreach (Action action in actions)
                        {
                            box.ExpandChanged += (string s) => { if (s == pane) action(); };
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns an action that activates the named pane. The panel and pane are checked now, so
        /// errors surface while building rather than on a click.
        /// </summary>
        private Action ProcessPanelBehavior(XmlNode behavior)
        {
            try
            {
                string boxName = AttributeToString(behavior, "ref");
                if (!_namedBoxes.ContainsKey(boxName))
                {
                    throw new Exception("Unresolved reference " + boxName);
                }
                PanelBox box = _namedBoxes[boxName] as PanelBox;
                if (box == null)
                {
                    throw new Exception(boxName + " is not a panel");
                }
                string pane = AttributeToString(behavior, "pane");
                if (!box.HasPane(pane))
                {
                    throw new Exception(boxName + " does not have a pane " + pane);
                }
                return () => box.Activate(pane);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom panel(" + behavior?.Attributes?.GetNamedItem("ref")?.Value + ")");
            }
        }

        /// <summary>
        /// collapseAll="true" returns CollapseAll and forbids pane and expanded on the same
        /// element. Otherwise pane must exist and expanded picks the operation: true expands, false
        /// collapses, toggle flips, solo calls ExpandSolo and toggleSolo calls ToggleSolo.
        /// </summary>
        private Action ProcessFoldawayBehavior(XmlNode behavior)
        {
            try
            {
                string boxName = AttributeToString(behavior, "ref");
                if (!_namedBoxes.ContainsKey(boxName))
                {
                    throw new Exception("Unresolved reference " + boxName);
                }
                FoldawayBox box = _namedBoxes[boxName] as FoldawayBox;
                if (box == null)
                {
                    throw new Exception(boxName + " is not a foldaway");
                }
                // Only true is listed for collapseAll. An absent attribute gives null, which
                // selects the per-pane branch.
                string collapseAll = AttributeToString(behavior, "collapseAll", new string[] { "true" }, null);
                if (collapseAll == null)
                {
                    string pane = AttributeToString(behavior, "pane");
                    if (!box.HasPane(pane))
                    {
                        throw new Exception(boxName + " does not have a pane " + pane);
                    }
                    string expanded = AttributeToString(behavior, "expanded", new string[] { "true", "false", "toggle", "solo", "toggleSolo" });
                    if (expanded == "true")
                    {
                        return () => box.ExpandPane(pane);
                    }
                    else if (expanded == "false")
                    {
                        return () => box.CollapsePane(pane);
                    }
                    else if (expanded == "toggle")
                    {
                        return () => box.TogglePane(pane);
                    }
                    else if (expanded == "solo")
                    {
                        return () => box.ExpandSolo(pane);
                    }
                    else if (expanded == "toggleSolo")
                    {
                        return () => box.ToggleSolo(pane);
                    }
                }
                else
                {
                    if (AttributeToString(behavior, "pane", (string)null) != null)
                    {
                        throw new Exception("collapseAll and pane cannot coexist");
                    }
                    if (AttributeToString(behavior, "expanded", (string)null) != null)
                    {
                        throw new Exception("collapseAll and expanded cannot coexist");
                    }
                    return () => box.CollapseAll();
                }
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom foldaway(" + behavior?.Attributes?.GetNamedItem("ref")?.Value + ")");
            }
        }

        /// <summary>
        /// Resolves ref to a ButtonBox and returns an action that changes its Enabled state.
        /// enabled="toggle" reads Enabled when the action runs, so repeated runs alternate; true
        /// and false set a fixed value.
        /// </summary>
        private Action ProcessButtonBehavior(XmlNode behavior)
        {
            try
            {
                string boxName = AttributeToString(behavior, "ref");
                if (!_namedBoxes.ContainsKey(boxName))
                {
                    throw new Exception("Unresolved reference " + boxName);
                }
                ButtonBox box = _namedBoxes[boxName] as ButtonBox;
                if (box == null)
                {
                    throw new Exception(boxName + " is not a button");
                }
                string action = AttributeToString(behavior, "enabled", new string[] { "true", "false", "toggle" });
                if (action == "true")
                {
                    return () => box.Enabled = true;
                }
                else if (action == "false")
                {
                    return () => box.Enabled = false;
                }
                else if (action == "toggle")
                {
                    return () => box.Enabled = !box.Enabled;
                }
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom button(" + behavior?.Attributes?.GetNamedItem("ref")?.Value + ")");
            }
        }

        /// <summary>
        /// Looks the name up in the static _scale table, which ScaleFromXml filled while the styles
        /// were parsed. Because the table is static, scales with IDs from earlier builders are
        /// found as well. reset="true" is the only operation accepted.
        /// </summary>
        private Action ProcessScaleBehavior(XmlNode behavior)
        {
            try
            {
                string scaleRef = AttributeToString(behavior, "ref");
                if (!_scale.ContainsKey(scaleRef))
                {
                    throw new Exception("Unresolved reference " + scaleRef);
                }
                Scale scale = _scale[scaleRef];
                string action = AttributeToString(behavior, "reset", new string[] { "true" });
                if (action == "true")
                {
                    return () => scale.Reset();
                }
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom scale(" + behavior?.Attributes?.GetNamedItem("ref")?.Value + ")");
            }
        }
        /// <summary>
        /// Compiles one action element into a parameterless delegate, chosen by the element name.
        /// Box kinds, constants, variables, functions and subroutines go to their own builders, and
        /// ifX through whileVariable start control blocks. A name of the form Class.Field is
        /// treated as a static stack or macro action read by reflection. Unknown names throw.
        /// </summary>
        private Action ProcessActionBehavior(XmlNode actionNode)
        {
            string[] method = actionNode.Name.Split('.');
            if (actionNode.Name == "panel")
            {
                return ProcessPanelBehavior(actionNode);
            }
            if (actionNode.Name == "button")
            {
                return ProcessButtonBehavior(actionNode);
            }
            if (actionNode.Name == "scale")
            {
                return ProcessScaleBehavior(actionNode);
            }
            if (actionNode.Name == "foldaway")
            {
                return ProcessFoldawayBehavior(actionNode);
            }
            if (actionNode.Name == "stack")
            {
                return ProcessStackBehavior(actionNode);
            }
            if (actionNode.Name == "constant_push" || actionNode.Name == "constant_multiply" || actionNode.Name == "constant_inverse")
            {
                return ProcessConstantBehavior(actionNode);
            }
            if (actionNode.Name == "variable_push" || actionNode.Name == "variable_store")
            {
                return ProcessVariableBehavior(actionNode);
            }
            if (actionNode.Name == "function")
            {
                return ProcessFunctionBehavior(actionNode);
            }
            if (actionNode.Name == "subroutine")
            {
                return ProcessSubroutineBehavior(actionNode);
            }
            if (actionNode.Name == "ifX" || actionNode.Name == "ifY" || actionNode.Name == "ifZ" || actionNode.Name == "ifT" || actionNode.Name == "ifSelection" || actionNode.Name == "ifVariable" || actionNode.Name == "whileX" || actionNode.Name == "whileY" || actionNode.Name == "whileZ" || actionNode.Name == "whileT" || actionNode.Name == "whileSelection" || actionNode.Name == "whileVariable")
            {
                return ProcessControlBehavior(actionNode);
            }
            // elif and else return an empty action. When ProcessControlBehavior built the
            // preceding if, it already walked forward through them into its chain. Worked case:
            // ifX, elifY, else gives one three-branch action from ifX, and empty actions from
            // elifY and else.
            if (actionNode.Name == "elifX" || actionNode.Name == "elifY" || actionNode.Name == "elifZ" || actionNode.Name == "elifT" || actionNode.Name == "elifSelection" || actionNode.Name == "elifVariable" || actionNode.Name == "else")
            {
                XmlNode prevNode = actionNode.PreviousSibling;
                // Only the immediately preceding sibling is checked, and it must be an if or an
                // elif. After a while, another action or nothing at all, the element throws.
                if (prevNode?.Name == "elifX" || prevNode?.Name == "elifY" || prevNode?.Name == "elifZ" || prevNode?.Name == "elifT" || prevNode?.Name == "elifSelection" || prevNode?.Name == "elifVariable")
                {
                    return () => { };
                }
                if (prevNode?.Name == "ifX" || prevNode?.Name == "ifY" || prevNode?.Name == "ifZ" || prevNode?.Name == "ifT" || prevNode?.Name == "ifSelection" || prevNode?.Name == "ifVariable")
                {
                    return () => { };
                }
                throw new Exception("'" + actionNode.Name + "' does not have a matching 'if'");
            }
            // The type check here only filters. ProcessStackActionBehavior repeats the lookup and
            // also resolves the field.
            if ((method.GetLength(0) == 2) && (Type.GetType("RPNCalculator." + method[0]) != null))
            {
                return ProcessStackActionBehavior(actionNode);
            }
            throw new Exception("Unknown behavior " + actionNode.Name);
        }
        /// <summary>
        /// ref is optional and defaults to the shared stack. selected="false" returns an action
        /// that clears the selection. Otherwise, action must name a stack or macro action.
        /// </summary>
        private Action ProcessStackBehavior(XmlNode behavior)
        {
            string boxName = AttributeToString(behavior, "ref", (string)null);
            if (boxName != null && !_namedBoxes.ContainsKey(boxName))
            {
                throw new Exception("Unresolved reference " + boxName);
            }
            // When ref is given, the named box must be a StackBox. Otherwise the as cast gives
            // null and the check below throws.
            StackBox box = boxName == null ? _stack : _namedBoxes[boxName] as StackBox;
            if (box == null)
            {
                throw new Exception(boxName + " is not a stack");
            }
            if (AttributeToString(behavior, "selected", new string[] { "false" }, null) == "false")
            {
                return () => StackItem.Deselect(true);
            }
            object action = AttributeToAction(behavior, "action", null);
            if (action != null)
            {
                if (action is StackBox.StackAction)
                {
                    // A stack action is skipped while the macro box is in macro mode. With a null
                    // macro box it always runs. It is invoked on _stack.
                    return () => { if (_macro?.MacroMode != true) ((StackBox.StackAction)action)(_stack); };
                }
                else if (action is MacroBox.MacroAction)
                {
                    return () => { ((MacroBox.MacroAction)action)(_macro); };
                }
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Splits the element name into a class and a static field, as in StackBox.Share. Returns a
        /// delegate that invokes the field's stack or macro action on the shared box. The field
        /// value is read once, here, at build time.
        /// </summary>
        private Action ProcessStackActionBehavior(XmlNode behavior)
        {
            string[] method = behavior.Name.Split('.');
            if (method.GetLength(0) != 2)
            {
                throw new Exception("Unexpected behavior " + behavior.Name);
            }
            Type type = Type.GetType("RPNCalculator." + method[0]);
            if (type == null)
            {
                throw new Exception("Unexpected type " + method[0]);
            }
            // GetField with only a name finds public fields, and GetValue(null) needs the field to
            // be static.
            FieldInfo fieldInfo = type.GetField(method[1]);
            if (fieldInfo == null)
            {
                throw new Exception("Unexpected action " + method[1]);
            }
            if ((fieldInfo.GetValue(null) is StackBox.StackAction stackAction))
            {
                return () => stackAction?.Invoke(_stack);
            }
            if ((fieldInfo.GetValue(null) is MacroBox.MacroAction macroAction))
            {
                return () => macroAction?.Invoke(_macro);
            }
            throw new Exception("Unexpection action " + method[1]);
        }

        /// <summary>
        /// For constant_multiply and constant_inverse, label, superscript, subscript and parameter
        /// replace the constant's own title in what they push. constant_push always uses the
        /// constant's own title.
        /// </summary>
        private Action ProcessConstantBehavior(XmlNode behavior)
        {
            // ref names the constant's ID under /root/values.
            string id = AttributeToString(behavior, "ref");
            if (behavior.Name == "constant_push")
            {
                return ConstantPush(id, behavior.OwnerDocument);
            }
            else if (behavior.Name == "constant_multiply")
            {
                // Allow hard coding a macro title
                return ConstantMultiply(id, behavior.OwnerDocument, behavior.Attributes?.GetNamedItem("label")?.Value, behavior.Attributes?.GetNamedItem("superscript")?.Value, behavior.Attributes?.GetNamedItem("subscript")?.Value, behavior.Attributes?.GetNamedItem("parameter")?.Value);
            }
            else if (behavior.Name == "constant_inverse")
            {
                // Allow hard coding a macro title
                return ConstantInverse(id, behavior.OwnerDocument, behavior.Attributes?.GetNamedItem("label")?.Value, behavior.Attributes?.GetNamedItem("superscript")?.Value, behavior.Attributes?.GetNamedItem("subscript")?.Value, behavior.Attributes?.GetNamedItem("parameter")?.Value);
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both forms define the variable from /root/values on first use.
        /// </summary>
        private Action ProcessVariableBehavior(XmlNode behavior)
        {
            string id = AttributeToString(behavior, "ref");
            if (behavior.Name == "variable_push")
            {
                return VariablePush(id, behavior.OwnerDocument);
            }
            else if (behavior.Name == "variable_store")
            {
                return VariableStore(id, behavior.OwnerDocument);
            }
            throw new NotImplementedException();
        }

        private Action ProcessFunctionBehavior(XmlNode behavior)
        {
            string id = AttributeToString(behavior, "ref");
            // Returns the cached body when the function was already compiled, and compiles it now
            // otherwise. Every reference to one ID therefore shares one delegate.
            return Function(id, behavior.OwnerDocument);
        }
        private Action ProcessSubroutineBehavior(XmlNode behavior)
        {
            string id = AttributeToString(behavior, "ref");
            return Subroutine(id, behavior.OwnerDocument);
        }

        /// <summary>
        /// Builds the delegate for an if chain or a while loop. For an if, it walks forward over
        /// the following siblings, collecting a condition and a body for each elif or else. It
        /// stops at another if, another while, a non-control element or the end. For a while, only
        /// that one element is taken. Each body is a multicast chain of its compiled child actions,
        /// so the children run in document order.
        /// </summary>
        private Action ProcessControlBehavior(XmlNode behavior)
        {
            // Build a list of if blocks
            List<KeyValuePair<Func<bool>, Action>> ifList = new List<KeyValuePair<Func<bool>, Action>>();
            XmlNode control = behavior;
            // processed starts false for a while, so the do-while body runs exactly once. For an
            // if it starts true and stays true while control elements follow.
            bool processed = !behavior.Name.StartsWith("while");
            do
            {
                switch (control?.Name)
                {
                    case "ifX":
                    case "elifX":
                    case "whileX":
                        {
                            // The condition reads X through a lambda, so the stack is inspected
                            // each time the action runs, not when it is built.
                            Func<bool> condition = ProcessControlCondition(control, () => _stack.PeekX);
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            // An empty branch gets a no-op, so the chain can always call Value().
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "ifY":
                    case "elifY":
                    case "whileY":
                        {
                            Func<bool> condition = ProcessControlCondition(control, () => _stack.PeekY);
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "ifZ":
                    case "elifZ":
                    case "whileZ":
                        {
                            Func<bool> condition = ProcessControlCondition(control, () => _stack.PeekZ);
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "ifT":
                    case "elifT":
                    case "whileT":
                        {
                            Func<bool> condition = ProcessControlCondition(control, () => _stack.PeekT);
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "ifSelection":
                    case "elifSelection":
                    case "whileSelection":
                        {
                            Func<bool> condition = ProcessControlCondition(control, () => StackItem.GetSelected());
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "ifVariable":
                    case "elifVariable":
                    case "whileVariable":
                        {
                            // VariablePush is called for its side effect. It defines the variable
                            // from /root/values if it is not yet known, so that GetValue can find
                            // it. The returned push action is discarded.
                            string id = XmlHelpers.AttributeToString(control, "ref");
                            VariablePush(id, control.OwnerDocument);
                            Func<bool> condition = ProcessControlCondition(control, () => MathVariable.GetValue(id));
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    case "else":
                        {
                            // else takes no attributes. Any attribute is rejected, and the error
                            // names the first one.
                            if (control.Attributes.Count > 0)
                            {
                                throw new Exception("'else' cannot have attribute " + control.Attributes[0].Name);
                            }
                            // An else condition is always true, so its body runs once the chain
                            // reaches it. A further else after it could never be chosen.
                            Func<bool> condition = () => true;
                            Action body = null;
                            foreach (XmlNode action in control.ChildNodes)
                            {
                                body += ProcessActionBehavior(action);
                            }
                            if (body == null) body = () => { };
                            ifList.Add(new KeyValuePair<Func<bool>, Action>(condition, body));
                        }
                        break;
                    default:
                        // A non-control sibling ends the chain and stays for ProcessActionBehavior
                        // to compile on its own. A null control at the end of the siblings also
                        // lands here, because switch on null matches no case.
                        processed = false;
                        break;
                }
                control = control?.NextSibling;
                // A following if or while starts a new, separate control block, so it ends this
                // chain.
                if (control?.Name?.StartsWith("if") == true) processed = false;
                if (control?.Name?.StartsWith("while") == true) processed = false;
            } while (processed);
            // Return a function to execute the "right" action body
            if (behavior.Name.StartsWith("while"))
            {
                // Only the first entry is used. The condition is evaluated again before each pass,
                // and TimeoutTimer ends a loop whose condition never turns false.
                return () => { while (ifList[0].Key() && !IrrationalNumber.TimeoutTimer.TimeExceeded()) ifList[0].Value(); };
            }
            else
            {
                // The first true condition runs its body and stops the chain. TimeoutTimer is
                // checked before each test, and once time is exceeded the action returns without
                // running any branch.
                return () => { foreach (KeyValuePair<Func<bool>, Action> pair in ifList) { if (IrrationalNumber.TimeoutTimer.TimeExceeded()) return; if (pair.Key()) { pair.Value(); return; } } };
            }
        }

        /// <summary>
        /// Combines tests on a stack item. wasSelected compares it with the selection saved when
        /// the innermost running function or subroutine started. isSelected compares it with the
        /// current selection. isType checks the equation's kind, and the value tests run on its
        /// result. Each nullable flag adds nothing when absent, requires its test when true, and
        /// requires the negation when false.
        /// </summary>
        private Func<bool> ProcessControlCondition(XmlNode behavior, Func<StackItem> match)
        {
            // The value tests see null when match returns null, or when the item has no results or
            // no value.
            Func<bool> valueCondition = ProcessControlCondition(behavior, () => match()?.Results?.Value);
            bool? wasSelected = XmlHelpers.AttributeToNullableBool(behavior, "wasSelected");
            bool? isSelected = XmlHelpers.AttributeToNullableBool(behavior, "isSelected");
            string typeName = XmlHelpers.AttributeToString(behavior, "isType", (string)null);
            if (typeName == null)
            {
                // _selection is pushed only inside function and subroutine bodies. Evaluating
                // wasSelected outside them calls Peek on an empty Stack, which throws
                // InvalidOperationException.
                return () => ((wasSelected != true || match() == _selection.Peek())
                           && (wasSelected != false || match() != _selection.Peek())
                           && (isSelected != true || match() == StackItem.GetSelected())
                           && (isSelected != false || match() != StackItem.GetSelected())
                           && valueCondition());
            }
            // isType is first tried as an RPNCalculator class and matched with IsAssignableFrom
            // against the equation's runtime type. IsAssignableFrom(null) returns false, so a
            // missing item or equation never matches.
            Type type = Type.GetType("RPNCalculator." + typeName);
            if (type != null)
            {
                return () => ((type.IsAssignableFrom(match()?.Equation?.GetType()))
                           && (wasSelected != true || match() == _selection.Peek())
                           && (wasSelected != false || match() != _selection.Peek())
                           && (isSelected != true || match() == StackItem.GetSelected())
                           && (isSelected != false || match() != StackItem.GetSelected())
                           && valueCondition());
            }
            // Otherwise the name is tried as a function ID. Function builds or finds that
            // function, and any failure, including a missing definition, is swallowed so that the
            // final error names the type. The match then compares the equation's custom function
            // ID.
            try
            {
                Function(typeName, behavior.OwnerDocument);
                return () => ((match()?.Equation as MathCustomFunction)?.ID == typeName
                           && (wasSelected != true || match() == _selection.Peek())
                           && (wasSelected != false || match() != _selection.Peek())
                           && (isSelected != true || match() == StackItem.GetSelected())
                           && (isSelected != false || match() != StackItem.GetSelected())
                           && valueCondition());
            }
            catch { }

            throw new Exception("Unknown type " + typeName);
        }

        /// <summary>
        /// Builds the value tests for an Irrational, which is read through match every time the
        /// condition runs. Every flag is a nullable bool with the same rule for absent, true and
        /// false. Complex values never satisfy isPositive or isNegative when true and always
        /// satisfy them when false, because the sign tests compare approximate only for non-complex
        /// values.
        /// </summary>
        private Func<bool> ProcessControlCondition(XmlNode behavior, Func<IrrationalNumber.Irrational> match)
        {
            bool? exists = XmlHelpers.AttributeToNullableBool(behavior, "exists");
            bool? isZero = XmlHelpers.AttributeToNullableBool(behavior, "isZero");
            bool? isComplex = XmlHelpers.AttributeToNullableBool(behavior, "isComplex");
            bool? isApproximate = XmlHelpers.AttributeToNullableBool(behavior, "isApproximate");
            bool? isBasedInteger = XmlHelpers.AttributeToNullableBool(behavior, "isBasedInteger");
            bool? isPerfectInteger = XmlHelpers.AttributeToNullableBool(behavior, "isPerfectInteger");
            bool? isPositive = XmlHelpers.AttributeToNullableBool(behavior, "isPositive");
            bool? isNegative = XmlHelpers.AttributeToNullableBool(behavior, "isNegative");
            string typeName = XmlHelpers.AttributeToString(behavior, "isType", (string)null);
            // When none of these attributes is given, isNonZero becomes true, so a bare ifX holds
            // only when X exists and is not zero. Worked case: X = 0 makes a bare ifX false; X = 3
            // makes it true. wasSelected and isSelected are not counted here, so ifX
            // isSelected="true" also needs a non-zero X.
            bool? isNonZero = exists == null && isZero == null && isComplex == null && isApproximate == null && isBasedInteger == null && isPerfectInteger == null && isPositive == null && isNegative == null && typeName == null ? true : (bool?)null;
            // isApproximate tests the type of the real part, while isBasedInteger and
            // isPerfectInteger test the type of the whole value.
            return () => ((exists != true || match() != null)
                       && (exists != false || !(match() != null))
                       && (isZero != true || match()?.IsZero() == true)
                       && (isZero != false || match()?.IsZero() == false)
                       && (isComplex != true || match() is IrrationalNumber.IrrationalComplex)
                       && (isComplex != false || !(match() is IrrationalNumber.IrrationalComplex))
                       && (isApproximate != true || match()?.real is IrrationalNumber.IrrationalApproximate)
                       && (isApproximate != false || !(match()?.real is IrrationalNumber.IrrationalApproximate))
                       && (isBasedInteger != true || match() is IrrationalNumber.IIrrationalInt64)
                       && (isBasedInteger != false || !(match() is IrrationalNumber.IIrrationalInt64))
                       && (isPerfectInteger != true || match() is IrrationalNumber.IrrationalInteger)
                       && (isPerfectInteger != false || !(match() is IrrationalNumber.IrrationalInteger))
                       && (isPositive != true || !(match() is IrrationalNumber.IrrationalComplex) && (match()?.approximate > 0))
                       && (isPositive != false || (match() is IrrationalNumber.IrrationalComplex) || !(match()?.approximate > 0))
                       && (isNegative != true || !(match() is IrrationalNumber.IrrationalComplex) && (match()?.approximate < 0))
                       && (isNegative != false || (match() is IrrationalNumber.IrrationalComplex) || !(match()?.approximate < 0))
                       && (isNonZero != true || match()?.IsZero() == false))
            ;
        }
        /// <summary>
        /// Both overloads return an action that pushes the constant onto the shared stack.
        /// </summary>
        private Action ConstantPush(string id, XmlDocument doc)
        {
            return ConstantPush(id, doc, null, null, null, null);
        }

        /// <summary>
        /// Resolves a constant by ID and reuses a MathConstant already cached in _namedBoxes.
        /// Otherwise the constant element is found at one of three depths under /root/values and
        /// its value deserialized. A new MathConstant is then created with the static equation
        /// style and cached under the ID. Constants share the same name table as layout boxes.
        /// </summary>
        private Action ConstantPush(string id, XmlDocument doc, string label, string superscript, string subscript, string parameter)
        {
            if (_namedBoxes.ContainsKey(id))
            {
                return (_namedBoxes[id] as MathConstant)?.ActionMaker(_stack);
            }
            XmlNode constant = doc.SelectSingleNode("/root/values/constant[@ID='" + id + "']|/root/values/region/constant[@ID='" + id + "']|/root/values/region/region/constant[@ID='" + id + "']");
            if (constant == null)
            {
                throw new Exception("Cannot resolve constant '" + id + "'");
            }
            // The title arguments matter only when the constant is first created. The only call
            // passes null, so the title always comes from the constant element.
            if (label == null) // If we don't already have a macro title, get it
            {
                label = AttributeToString(constant, "label");
                superscript = AttributeToString(constant, "superscript", (string)null);
                subscript = AttributeToString(constant, "subscript", (string)null);
                parameter = AttributeToString(constant, "parameter", (string)null);
            }
            IrrationalNumber.Irrational value = MathValue.DeserializeIrrational(constant, true);
            MathConstant mathValue = new MathConstant(label, superscript, subscript, parameter, value, StackBox.EquationDrawProps);
            // Add rather than the indexer, since the ID was found absent above.
            _namedBoxes.Add(id, mathValue);
            return mathValue.ActionMaker(_stack);
        }

        private Action ConstantMultiply(string id, XmlDocument doc)
        {
            return ConstantMultiply(id, doc, null, null, null, null);
        }

        /// <summary>
        /// Makes sure the constant is cached, then builds a second MathConstant with the same value
        /// and the given or cached title. Returns an action that multiplies X by it: the action
        /// needs one stack item, pushes the constant, pops it and X, and pushes a
        /// MathMultiplyConstant. Its result is evaluated at once into a MathResult.
        /// </summary>
        private Action ConstantMultiply(string id, XmlDocument doc, string label, string superscript, string subscript, string parameter)
        {
            if (!_namedBoxes.ContainsKey(id))
            {
                // Called for its caching side effect. The push action it returns is not needed.
                ConstantPush(id, doc);
            }
            if (!_namedBoxes.ContainsKey(id))
            {
                throw new Exception("Cannot resolve constant " + id);
            }
            MathConstant cachedValue = _namedBoxes[id] as MathConstant;
            if (cachedValue == null)
            {
                throw new Exception(id + " is not a constant");
            }
            if (label == null) // If we don't already have a label, use the cached constant's label instead
            {
                label = cachedValue.Label;
                superscript = cachedValue.Superscript;
                subscript = cachedValue.Subscript;
                parameter = cachedValue.Parameter;
            }
            MathConstant value = new MathConstant(label, superscript, subscript, parameter, cachedValue.Value, StackBox.EquationDrawProps);
            Action push = value.ActionMaker(_stack);
            return () =>
            {
                // EnsureParameters(1) makes sure X exists before the constant is pushed. If it
                // fails, nothing is pushed.
                if (!_stack.EnsureParameters(1)) return;
                push();
                // Pop(false) removes the constant just pushed, and the second Pop removes the
                // original X. StripDisplay is applied to both before they are combined.
                MathValue rhs = _stack.Pop(false).Equation.StripDisplay();
                MathValue lhs = _stack.Pop().Equation.StripDisplay();
                // An operand of lower priority than multiply and divide is wrapped in MathParen,
                // so the product displays it as a group.
                if (lhs.Priority < MathValue.PriorityMultiplyDivide) lhs = new MathParen(lhs, StackBox.EquationDrawProps);
                MathValue equation = new MathMultiplyConstant(lhs, rhs, true, StackBox.EquationDrawProps);
                MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);
                _stack.Push(new StackItem(equation, results));
            };
        }

        private Action ConstantInverse(string id, XmlDocument doc)
        {
            return ConstantInverse(id, doc, null, null, null, null);
        }

        /// <summary>
        /// Same steps as ConstantMultiply. The only difference is the false passed to
        /// MathMultiplyConstant.
        /// </summary>
        private Action ConstantInverse(string id, XmlDocument doc, string label, string superscript, string subscript, string parameter)
        {
            if (!_namedBoxes.ContainsKey(id))
            {
                ConstantPush(id, doc);
            }
            if (!_namedBoxes.ContainsKey(id))
            {
                throw new Exception("Cannot resolve constant " + id);
            }
            MathConstant cachedValue = _namedBoxes[id] as MathConstant;
            if (cachedValue == null)
            {
                throw new Exception(id + " is not a constant");
            }
            if (label == null) // If we don't already have a label, use the cached constant's label instead
            {
                label = cachedValue.Label;
                superscript = cachedValue.Superscript;
                subscript = cachedValue.Subscript;
                parameter = cachedValue.Parameter;
            }
            MathConstant value = new MathConstant(label, superscript, subscript, parameter, cachedValue.Value, StackBox.EquationDrawProps);
            Action push = value.ActionMaker(_stack);
            return () =>
            {
                if (!_stack.EnsureParameters(1)) return;
                push();
                MathValue rhs = _stack.Pop(false).Equation.StripDisplay();
                MathValue lhs = _stack.Pop().Equation.StripDisplay();
                if (lhs.Priority < MathValue.PriorityMultiplyDivide) lhs = new MathParen(lhs, StackBox.EquationDrawProps);
                MathValue equation = new MathMultiplyConstant(lhs, rhs, false, StackBox.EquationDrawProps);
                MathValue results = new MathResult(equation.Value, StackBox.ResultsDrawProps);
                _stack.Push(new StackItem(equation, results));
            };
        }

        /// <summary>
        /// Returns an action that pushes the variable. The static MathVariable registry is checked
        /// first. An unknown ID is defined from its element under /root/values, with its title and
        /// initial value, and later calls reuse that definition.
        /// </summary>
        private Action VariablePush(string id, XmlDocument doc)
        {
            if (MathVariable.IsVariableDefined(id))
            {
                return MathVariable.ActionMaker(id, _stack);
            }
            // Same three-depth lookup under /root/values as for constants.
            XmlNode variable = doc.SelectSingleNode("/root/values/variable[@ID='" + id + "']|/root/values/region/variable[@ID='" + id + "']|/root/values/region/region/variable[@ID='" + id + "']");
            if (variable == null)
            {
                throw new Exception("Cannot resolve variable '" + id + "'");
            }
            string label = AttributeToString(variable, "label");
            string superscript = AttributeToString(variable, "superscript", (string)null);
            string subscript = AttributeToString(variable, "subscript", (string)null);
            string parameter = AttributeToString(variable, "parameter", (string)null);
            IrrationalNumber.Irrational value = MathValue.DeserializeIrrational(variable, true);
            MathVariable.DefineVariable(label, superscript, subscript, parameter, id, value);
            return MathVariable.ActionMaker(id, _stack);
        }

        /// <summary>
        /// Same resolution as VariablePush, but returns the MathVariableStore action, which stores
        /// into the variable.
        /// </summary>
        private Action VariableStore(string id, XmlDocument doc)
        {
            if (MathVariable.IsVariableDefined(id))
            {
                return MathVariableStore.ActionMaker(id, _stack);
            }
            XmlNode variable = doc.SelectSingleNode("/root/values/variable[@ID='" + id + "']|/root/values/region/variable[@ID='" + id + "']|/root/values/region/region/variable[@ID='" + id + "']");
            if (variable == null)
            {
                throw new Exception("Cannot resolve variable '" + id + "'");
            }
            string label = AttributeToString(variable, "label");
            string superscript = AttributeToString(variable, "superscript", (string)null);
            string subscript = AttributeToString(variable, "subscript", (string)null);
            string parameter = AttributeToString(variable, "parameter", (string)null);
            IrrationalNumber.Irrational value = MathValue.DeserializeIrrational(variable, true);
            MathVariable.DefineVariable(label, superscript, subscript, parameter, id, value);
            return MathVariableStore.ActionMaker(id, _stack);
        }

        /// <summary>
        /// Resolves a user function by ID into an action cached in _stack.Functions. The definition
        /// is found at one of three depths under /root/values. It supplies a label, an optional
        /// superscript and subscript, supportsMacros, supportsSolver and a parameters count. A
        /// missing definition throws MissingMethodException, which AttributeToAction uses to tell
        /// an absent function from a broken one.
        /// </summary>
        private Action Function(string id, XmlDocument doc)
        {
            if (_stack.Functions.ContainsKey(id))
            {
                // A null entry means the function is still being compiled, so the caller is inside
                // its own body. The deferred lambda looks the body up at run time, when it has
                // been stored.
                if (_stack.Functions[id] != null)
                {
                    // Function body exists
                    return _stack.Functions[id];
                }
                // Defer evaluation until actual usage to avoid stack overflow when making recursive functions
                // i.e. a function that calls itself must actually call itself
                return () => _stack.Functions[id]();
            }
            XmlNode function = doc.SelectSingleNode("/root/values/function[@ID='" + id + "']|/root/values/region/function[@ID='" + id + "']|/root/values/region/region/function[@ID='" + id + "']");
            if (function == null)
            {
                throw new MissingMethodException("Cannot resolve function '" + id + "'");
            }
            // Special rule:  Only define the behavior once.  Doing this twice can be bad.  Init to null when starting!
            _stack.Functions[id] = null;
            try
            {
                string label = AttributeToString(function, "label");
                string superscript = AttributeToString(function, "superscript", (string)null);
                string subscript = AttributeToString(function, "subscript", (string)null);
                bool supportsMacros = AttributeToString(function, "supportsMacros", new string[] { "true", "false" }, "false") == "true";
                bool supportsSolver = AttributeToString(function, "supportsSolver", new string[] { "true", "false" }, "false") == "true";
                // parameters defaults to 0, and a negative count is rejected.
                int parameters = AttributeToInt(function, "parameters", 0);
                if (parameters < 0)
                {
                    throw new Exception("Attribute 'parameters' expects an integer value greater than or equal to 0.  Received '" + parameters + "'.");
                }
                Action action = null;
                // The child actions compile in document order into one multicast delegate. A
                // reference to this same function inside them hits the null placeholder and
                // receives the deferred lambda.
                foreach (XmlNode actionNode in function.ChildNodes)
                {
                    action += ProcessActionBehavior(actionNode);
                }
                if (action == null) action = () => { };
                // The runtime body checks and isolates the arguments. It runs the actions under a
                // guard that stops them from popping below the arguments, then replaces the single
                // popped result with a MathCustomFunction item that shows the call. Any failure
                // restores the stack, the console text and LastX as they were: a blocked pop, an
                // EnsureParameters failure, an exception or the timeout.
                Action actionBody = () =>
                {
                    // Records the selection at entry, so wasSelected conditions inside the body
                    // compare against it.
                    _selection.Push(StackItem.GetSelected());
                    string originalConsole;
                    try
                    {
                        // Saved so that changes made by the pops below can be detected and undone.
                        originalConsole = _stack.Console.Text;
                        // Support popping
                        if (!_stack.EnsureParameters(parameters)) return;
                        // succeeded is captured by the handlers below, so each of them can mark
                        // the call as failed.
                        bool succeeded = true;
                        Action ensureParametersFailure = () => { succeeded = false; };
                        // Any EnsureParameters failure raised while the body's actions run marks
                        // the call as failed through this handler.
                        _stack.EnsureParametersFailure += ensureParametersFailure;
                        StackItem originalLastX = _stack.LastX;
                        List<StackItem> parameterItems = new List<StackItem>();
                        // Worked case: parameters = 2 and the stack ends in a, b with b in X. b is
                        // popped and inserted at index 0, then a is inserted before it, giving [a,
                        // b]. minimumCount is the depth below them, and pushing both back restores
                        // a, b in the same order.
                        for (int i = 0; i < parameters; i++)
                        {
                            parameterItems.Insert(0, _stack.Pop());
                        }
                        // minimumCount is the depth the body may not pop below. Everything beneath
                        // the arguments belongs to the caller.
                        int minimumCount = _stack.Count;
                        for (int i = 0; i < parameters; i++) _stack.Push(parameterItems[i]);
                        if (originalConsole != _stack.Console.Text) StackBox.Explode(_stack);
                        // Make a temporary PrePop event handler that prevents popping too far
                        Func<StackBox, bool> popHandler = (s) =>
                        {
                            // A pop is allowed only while the stack is deeper than minimumCount.
                            // The first blocked pop beeps and marks the failure; later ones stay
                            // silent.
                            bool ret = s.Count > minimumCount;
                            if (!ret && succeeded) { StackBox.Beep(); succeeded = false; }
                            return ret;
                        };
                        // Attached only while the body runs and detached before either outcome is
                        // handled, so ordinary pops elsewhere are unaffected.
                        _stack.PrePop += popHandler;
                        // Push the value so function arguments can use it
                        StackItem tempR = null;
                        try
                        {
                            // Execute actions
                            action();
                            // Process temporary results
                            tempR = _stack.Pop();
                            // Special rule: if timeout expired, fail
                            if (IrrationalNumber.TimeoutTimer.TimeExceeded() && succeeded) { StackBox.Beep(); succeeded = false; }
                        }
                        catch
                        {
                            // Exceptions from the body are absorbed. They count as failure, and
                            // they beep unless a beep already happened.
                            if (succeeded) { StackBox.Beep(); }
                            succeeded = false;
                        }
                        // Remove event handler
                        _stack.PrePop -= popHandler;
                        _stack.EnsureParametersFailure -= ensureParametersFailure;
                        // The rollback pops everything above minimumCount, stopping if a pop
                        // returns null. It then pushes the original arguments back and restores
                        // the console text and LastX.
                        if (!succeeded)
                        {
                            // Undo changes to stack
                            while (_stack.Count > minimumCount) { if (_stack.Pop() == null) return; }
                            for (int i = 0; i < parameterItems.Count; i++) _stack.Push(parameterItems[i]);
                            if (originalConsole != _stack.Console.Text) StackBox.Explode(_stack);
                            _stack.Console.Text = originalConsole;
                            _stack.LastX = originalLastX;
                            return;
                        }
                        // Finish executing actions actual push result
                        MathValue results = tempR.Results;
                        // The argument equations are cloned, so the function display holds its own
                        // copies of the arguments.
                        MathBox[] arguments = parameterItems.Select(s => s.Equation.Clone()).ToArray();
                        // The new item pairs a display of the function call with the results of
                        // the value the body left on top.
                        MathCustomFunction equation = new MathCustomFunction(label, superscript, subscript, arguments, results.Value, tempR.Equation, id, StackBox.EquationDrawProps);
                        equation.SupportsMacros = supportsMacros;
                        equation.SupportsSolver = supportsSolver;
                        _stack.Push(new StackItem(equation, results));
                        // LastX becomes the original X argument. With no parameters, it keeps its
                        // earlier value.
                        if (parameterItems.Count > 0) _stack.LastX = parameterItems.Last();
                        else _stack.LastX = originalLastX;
                    }
                    finally
                    {
                        // Runs on every exit, including the early return when EnsureParameters
                        // fails, so _selection stays balanced.
                        _selection.Pop();
                    }
                };
                // Store function body for deferred evaluation
                _stack.Functions[id] = actionBody;
                // Stored before returning, replacing the null placeholder, so the deferred lambdas
                // from recursive references now find this body.
                return _stack.Functions[id];
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom function(" + id + ")");
            }
        }

        /// <summary>
        /// Resolves a subroutine by ID into an action cached in _stack.Subroutines. It uses the
        /// same null placeholder for recursion and the same MissingMethodException for a missing
        /// definition as Function does. Unlike a function, a subroutine leaves whatever its actions
        /// produce on the stack instead of wrapping one result.
        /// </summary>
        private Action Subroutine(string id, XmlDocument doc)
        {
            if (_stack.Subroutines.ContainsKey(id))
            {
                if (_stack.Subroutines[id] != null)
                {
                    // Subroutine body exists
                    return _stack.Subroutines[id];
                }
                // Defer evaluation until actual usage to avoid stack overflow when making recursive subroutines
                // i.e. a subroutine that calls itself must actually call itself
                return () => _stack.Subroutines[id]();
            }
            XmlNode subroutine = doc.SelectSingleNode("/root/values/subroutine[@ID='" + id + "']|/root/values/region/subroutine[@ID='" + id + "']|/root/values/region/region/subroutine[@ID='" + id + "']");
            if (subroutine == null)
            {
                throw new MissingMethodException("Cannot resolve subroutine '" + id + "'");
            }
            // Special rule:  Only define the behavior once.  Doing this twice can be bad.  Init to null when starting!
            _stack.Subroutines[id] = null;
            try
            {
                int parameters = AttributeToInt(subroutine, "parameters", 0);
                if (parameters < 0)
                {
                    throw new Exception("Attribute 'parameters' expects an integer value greater than or equal to 0.  Received '" + parameters + "'.");
                }
                // An explicit parameters value selects fixed mode. When the attribute is absent,
                // parameters becomes -1 and selects dynamic mode, where the body may consume any
                // number of items.
                if (AttributeToString(subroutine, "parameters", (string)null) == null)
                {
                    parameters = -1;
                }
                Action action = null;
                foreach (XmlNode actionNode in subroutine.ChildNodes)
                {
                    action += ProcessActionBehavior(actionNode);
                }
                if (action == null) action = () => { };
                Action actionBody;
                if (parameters >= 0)
                {
                    // Fixed mode runs like a function body with the given argument count,
                    // including the pop guard and the rollback. It pushes no new item, so the
                    // stack is left as the actions made it.
                    actionBody = () =>
                    {
                        _selection.Push(StackItem.GetSelected());
                        string originalConsole;
                        try
                        {
                            originalConsole = _stack.Console.Text;
                            // Support popping
                            if (!_stack.EnsureParameters(parameters)) return;
                            bool succeeded = true;
                            Action ensureParametersFailure = () => { succeeded = false; };
                            _stack.EnsureParametersFailure += ensureParametersFailure;
                            StackItem originalLastX = _stack.LastX;
                            List<StackItem> parameterItems = new List<StackItem>();
                            for (int i = 0; i < parameters; i++)
                            {
                                parameterItems.Insert(0, _stack.Pop());
                            }
                            int minimumCount = _stack.Count;
                            for (int i = 0; i < parameters; i++) _stack.Push(parameterItems[i]);
                            if (originalConsole != _stack.Console.Text) StackBox.Explode(_stack);
                            // Make a temporary PrePop event handler that prevents popping too far
                            Func<StackBox, bool> popHandler = (s) =>
                            {
                                bool ret = s.Count > minimumCount;
                                if (!ret && succeeded) { StackBox.Beep(); succeeded = false; }
                                return ret;
                            };
                            _stack.PrePop += popHandler;
                            // Push the value so subroutine arguments can use it
                            try
                            {
                                // Execute actions
                                action();
                                // Special rule: if timeout expired, fail
                                if (IrrationalNumber.TimeoutTimer.TimeExceeded() && succeeded) { StackBox.Beep(); succeeded = false; }
                            }
                            catch
                            {
                                if (succeeded) { StackBox.Beep(); }
                                succeeded = false;
                            }
                            // Remove event handler
                            _stack.PrePop -= popHandler;
                            _stack.EnsureParametersFailure -= ensureParametersFailure;
                            if (!succeeded)
                            {
                                // Undo changes to stack
                                while (_stack.Count > minimumCount) { if (_stack.Pop() == null) return; }
                                for (int i = 0; i < parameterItems.Count; i++) _stack.Push(parameterItems[i]);
                                if (originalConsole != _stack.Console.Text) StackBox.Explode(_stack);
                                _stack.Console.Text = originalConsole;
                                _stack.LastX = originalLastX;
                                return;
                            }
                            if (parameterItems.Count > 0) _stack.LastX = parameterItems.Last();
                            else _stack.LastX = originalLastX;
                        }
                        finally
                        {
                            _selection.Pop();
                        }
                    };
                }
                else
                {
                    // Dynamic mode records each item the body pops from below its entry depth, so
                    // that a failure can put exactly those items back.
                    actionBody = () =>
                    {
                        _selection.Push(StackItem.GetSelected());
                        string originalConsole;
                        try
                        {
                            originalConsole = _stack.Console.Text;
                            bool succeeded = true;
                            Action ensureParametersFailure = () => { succeeded = false; };
                            _stack.EnsureParametersFailure += ensureParametersFailure;
                            StackItem originalLastX = _stack.LastX;
                            List<StackItem> parameterItems = new List<StackItem>();
                            // minimumCount starts at the current depth and drops by one each time
                            // the body pops below it.
                            int minimumCount = _stack.Count;
                            // Make a temporary PrePop event handler that screens console MathValues and prevents popping too top stack MathValues
                            Func<StackBox, bool> popHandler = (s) =>
                            {
                                // After a failure, every further pop is refused.
                                if (!succeeded) return false;
                                MathValue consoleValue = s.Console.ConsoleValue();
                                // A value in the console always lets the pop go ahead. When
                                // CouldTrySetTextOfPop also reports true, minimumCount is lowered
                                // by one.
                                if (consoleValue != null)
                                {
                                    // Screen console MathValues
                                    if (s.Console.CouldTrySetTextOfPop(out string text))
                                    {
                                        // Next pop will be from the console
                                        minimumCount--;
                                    }
                                    return true;
                                }
                                // If nothing in the console, make sure we can pop first
                                bool ret = s.EnsureParameters(1);
                                // If the stack cannot supply an item, the run fails with a beep.
                                if (!ret)
                                {
                                    StackBox.Beep();
                                    succeeded = false;
                                    return ret;
                                }
                                // Worked case: the stack holds a, b, so count is 2 and
                                // minimumCount is 2. The first pop sees count equal to
                                // minimumCount, lowers it to 1 and records b. The second pop
                                // lowers it to 0 and inserts a in front, giving [a, b]. On failure
                                // the stack is cut back to 0 items and a, b are pushed again.
                                if (minimumCount == _stack.Count)
                                {
                                    // Next pop will come from the stack
                                    minimumCount--;
                                    // Peek is read before the pop happens, so the recorded item is
                                    // the one about to be removed.
                                    parameterItems.Insert(0, _stack.Peek);
                                }
                                return ret;
                            };
                            _stack.PrePop += popHandler;
                            // Push the value so subroutine arguments can use it
                            try
                            {
                                // Execute actions
                                action();
                                // Special rule: if timeout expired, fail
                                if (IrrationalNumber.TimeoutTimer.TimeExceeded() && succeeded) { StackBox.Beep(); succeeded = false; }
                            }
                            catch
                            {
                                if (succeeded) { StackBox.Beep(); }
                                succeeded = false;
                            }
                            // Remove event handler
                            _stack.PrePop -= popHandler;
                            _stack.EnsureParametersFailure -= ensureParametersFailure;
                            // The rollback pushes back only the recorded items, so exactly what
                            // the body consumed from below is restored.
                            if (!succeeded)
                            {
                                // Undo changes to stack
                                while (_stack.Count > minimumCount) { if (_stack.Pop() == null) return; }
                                for (int i = 0; i < parameterItems.Count; i++) _stack.Push(parameterItems[i]);
                                _stack.Console.Text = originalConsole;
                                _stack.LastX = originalLastX;
                                return;
                            }
                            // LastX becomes the last recorded item, which is the entry X whenever
                            // anything was consumed.
                            if (parameterItems.Count > 0) _stack.LastX = parameterItems.Last();
                            else _stack.LastX = originalLastX;
                        }
                        finally
                        {
                            _selection.Pop();
                        }
                    };
                }
                // Store subroutine body for deferred evaluation
                _stack.Subroutines[id] = actionBody;
                // Stored before returning, replacing the null placeholder so that recursive
                // references resolve.
                return _stack.Subroutines[id];
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom subroutine(" + id + ")");
            }
        }

        /// <summary>
        /// Reads a button or stack action attribute. A value of the form Class.Field, such as
        /// StackBox.Share, names a static field of an RPNCalculator class holding a StackAction or
        /// MacroAction, and the field's value is returned. Any other value is tried as a function
        /// ID, then as a subroutine ID.
        /// </summary>
        private object AttributeToAction(XmlNode node, string attribute, object defaultValue)
        {
            string actionName = AttributeToString(node, attribute, (string)null);
            // An absent attribute returns defaultValue without any lookup.
            if (actionName == null) return defaultValue;
            try
            {
                // Worked case: a plain function ID splits into one part and throws here, and the
                // catch below then finds it as a function.
                string[] method = actionName.Split('.');
                if (method.Count() != 2)
                {
                    throw new Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + actionName + "'.");
                }
                Type type = Type.GetType("RPNCalculator." + method[0]);
                if (type == null)
                {
                    throw new Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + actionName + "'.");
                }
                // Because of the null-conditional, a missing field and a field holding null both
                // reach the same error.
                object action = type.GetField(method[1])?.GetValue(null);
                if (action == null)
                {
                    throw new Exception("Attribute '" + attribute + "' expects a valid action.  Received '" + actionName + "'.");
                }
                // A field that exists but holds any other type is still rejected.
                if (action is StackBox.StackAction) return action;
                if (action is MacroBox.MacroAction) return action;
                throw new Exception("Attribute '" + attribute + "' expects a valid event.  Received '" + actionName + "'.");
            }
            catch (Exception)
            {
                // A MissingMethodException means there is no definition by that name, and the
                // search moves on to the next kind. Any other exception, such as an error inside a
                // definition that was found, propagates unchanged.
                try
                {
                    return Function(actionName, node.OwnerDocument);
                }
                catch (MissingMethodException) { } catch (Exception) { throw; }
                try
                {
                    return Subroutine(actionName, node.OwnerDocument);
                }
                catch (MissingMethodException) { } catch (Exception) { throw; }
                // throw; here rethrows the exception from the Class.Field attempt, because neither
                // a function nor a subroutine of that name exists.
                throw;
            }
        }

        /// <summary>
        /// IDs are optional, and null or empty IDs are not registered. A repeated ID throws, so
        /// every ID is unique across all layout kinds.
        /// </summary>
        private void StoreNamedBox(XmlNode node, Box value)
        {
            string name = node.Attributes?.GetNamedItem("ID")?.Value;
            if (name == null) return;
            if (name == "") return;
            if (_namedBoxes.ContainsKey(name))
            {
                throw new Exception("ID '" + name + "' is already defined");
            }
            _namedBoxes[name] = value;
        }

        /// <summary>
        /// Returns the Scale for a scale element. An ID already in the static _scale table returns
        /// that Scale, even one from an earlier builder. With ref, the referenced node's Scale
        /// itself is returned, so both names share one object. Otherwise a new Scale is made, and a
        /// max attribute limits it through NoBiggerThan to the Scale of the named node. Every
        /// result is appended to _rawScales.
        /// </summary>
        private Scale ScaleFromXml(XmlNode scale)
        {
            try
            {
                if (scale == null)
                {
                    throw new Exception("Cannot resolve scale reference");
                }
                if (scale.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_scale.ContainsKey(scale.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _scale[scale.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                Scale result = null;
                if (scale.Attributes?.GetNamedItem("ref") != null)
                {
                    result = ScaleFromXml(XmlHelpers.FindMatchingAppearanceNode(scale, "scale"));
                }
                if (result == null)
                {
                    result = new Scale();
                    if (scale.Attributes?.GetNamedItem("max") is XmlNode maxScale)
                    {
                        result.NoBiggerThan(ScaleFromXml(XmlHelpers.FindMatchingAppearanceNode(scale, "scale", maxScale?.Value)));
                    }
                }
                if (result == null)
                {
                    throw new Exception("Unexpected error creating scale");
                }
                if (scale.Attributes?.GetNamedItem("ID") != null)
                {
                    _scale[scale.Attributes?.GetNamedItem("ID")?.Value] = result;
                }
                _rawScales.Add(result);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom scale(" + scale?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }
        /// <summary>
        /// Resets every Scale that ScaleFromXml appended in any builder, since the list is static.
        /// </summary>
        public static void ResetReferenceScales()
        {
            foreach (Scale scale in _rawScales)
            {
                scale.Reset();
            }
        }

        /// <summary>
        /// Returns the color for a color element, cached by ID in _colors. A value attribute is
        /// parsed as hexadecimal after its last x, so 0xFF0000FF and FF0000FF give the same result.
        /// Without a value attribute, the matching appearance node is resolved recursively.
        /// </summary>
        private Android.Graphics.Color BoxColorFromXml(XmlNode color)
        {
            try
            {
                if (color == null)
                {
                    throw new Exception("Cannot resolve color reference");
                }
                if (color.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_colors.ContainsKey(color.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _colors[color.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                Android.Graphics.Color? result = null;
                if (color.Attributes?.GetNamedItem("value") != null)
                {
                    try
                    {
                        // Convert.ToInt32 with base 16 accepts all eight digits and returns a
                        // negative int when the top bit is set. The Color constructor reads the
                        // int as packed ARGB, so FF0000FF is opaque blue.
                        result = new Android.Graphics.Color(Convert.ToInt32(color.Attributes?.GetNamedItem("value")?.Value.Split('x').Last(), 16));
                    }
                    catch
                    {
                        throw new Exception("Cannot parse 'value' " + color.Attributes?.GetNamedItem("value")?.Value);
                    }
                }
                result = result ?? BoxColorFromXml(XmlHelpers.FindMatchingAppearanceNode(color, "color"));
                if (result == null)
                {
                    throw new Exception("Cannot resolve 'value'");
                }
                if (color.Attributes?.GetNamedItem("ID")?.Value != null)
                {
                    _colors[color.Attributes?.GetNamedItem("ID")?.Value] = result.Value;
                }
                return result.Value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom color(" + color?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// A font has family, style and size attributes, each optional. Missing ones are taken from
        /// a ref font, and after that all three must be known. style accepts regular, bold, italic
        /// or bold italic. size is parsed with the invariant culture, so 12.5 works in any locale,
        /// and it is kept unscaled, unlike pen widths.
        /// </summary>
        private BoxFont BoxFontFromXml(XmlNode font)
        {
            try
            {
                if (font == null)
                {
                    throw new Exception("Cannot resolve font reference");
                }
                if (font.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_fonts.ContainsKey(font.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _fonts[font.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                string family = null;
                float? size = null;
                TypefaceStyle? style = null;
                if (font.Attributes?.GetNamedItem("family") != null)
                {
                    try
                    {
                        family = font.Attributes?.GetNamedItem("family")?.Value;
                    }
                    catch
                    {
                    }
                    if (family == null)
                    {
                        throw new Exception("Cannot resolve 'family' " + font.Attributes?.GetNamedItem("family")?.Value);
                    }
                }
                if (font.Attributes?.GetNamedItem("style") != null)
                {
                    try
                    {
                        if (font.Attributes?.GetNamedItem("style")?.Value == "regular") style = TypefaceStyle.Normal;
                        else if (font.Attributes?.GetNamedItem("style")?.Value == "bold") style = TypefaceStyle.Bold;
                        else if (font.Attributes?.GetNamedItem("style")?.Value == "italic") style = TypefaceStyle.Italic;
                        else if (font.Attributes?.GetNamedItem("style")?.Value == "bold italic") style = TypefaceStyle.BoldItalic;
                    }
                    catch
                    {
                    }
                    if (style == null)
                    {
                        throw new Exception("Cannot resolve 'style' " + font.Attributes?.GetNamedItem("style")?.Value);
                    }
                }
                if (font.Attributes?.GetNamedItem("size") != null)
                {
                    try
                    {
                        size = float.Parse(font.Attributes?.GetNamedItem("size")?.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                    if (size == null)
                    {
                        throw new Exception("Cannot resolve 'size' " + font.Attributes?.GetNamedItem("size")?.Value);
                    }
                }
                if (family == null || style == null || size == null)
                {
                    if (font.Attributes?.GetNamedItem("ref") != null)
                    {
                        // Defer to reference font
                        BoxFont reference = BoxFontFromXml(XmlHelpers.FindMatchingAppearanceNode(font, "font"));
                        // UnscaledSize is taken from the reference, so the new font holds the same
                        // raw size as the font it refers to.
                        family = family ?? reference.TypefaceName;
                        style = style ?? reference.TypefaceStyle;
                        size = size ?? reference.UnscaledSize;
                    }
                }
                if (family == null)
                {
                    throw new Exception("Cannot resolve 'family'");
                }
                if (style == null)
                {
                    throw new Exception("Cannot resolve 'style'");
                }
                if (size == null)
                {
                    throw new Exception("Cannot resolve 'size'");
                }
                BoxFont result = new BoxFont(family, size.Value, style.Value);
                if (result == null)
                {
                    throw new Exception("Unexpected error creating font");
                }
                if (font.Attributes?.GetNamedItem("ID") != null)
                {
                    _fonts[font.Attributes?.GetNamedItem("ID")?.Value] = result;
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom font(" + font?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// A pen has a color child, a size and a dashStyle, each optional, and missing parts come
        /// from a ref pen. The size is multiplied by BoxGraphics.Density: size 2 at Density 1.5
        /// gives width 3. dashStyle accepts solid, dash, dot, dashDot or dashDotDot and defaults to
        /// solid after the ref step. Color and size must end up known.
        /// </summary>
        private BoxPen BoxPenFromXml(XmlNode pen)
        {
            try
            {
                if (pen == null)
                {
                    throw new Exception("Cannot resolve pen reference");
                }
                if (pen.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_pens.ContainsKey(pen.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _pens[pen.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                Android.Graphics.Color? color = null;
                float? width = null;
                string dashStyle = null;
                XmlNode colorNode = pen.SelectSingleNode("color");
                if (colorNode != null)
                {
                    color = BoxColorFromXml(colorNode);
                    if (color == null)
                    {
                        throw new Exception("Cannot resolve 'color'");
                    }
                }
                if (pen.Attributes?.GetNamedItem("size") != null)
                {
                    try
                    {
                        width = float.Parse(pen.Attributes?.GetNamedItem("size")?.Value, System.Globalization.CultureInfo.InvariantCulture) * BoxGraphics.Density;
                    }
                    catch
                    {
                    }
                    if (width == null)
                    {
                        throw new Exception("Cannot resolve 'size' " + pen.Attributes?.GetNamedItem("size")?.Value);
                    }
                }
                if (pen.Attributes?.GetNamedItem("dashStyle") != null)
                {
                    if (pen.Attributes?.GetNamedItem("dashStyle")?.Value == "solid")
                    {
                        dashStyle = "solid";
                    }
                    else if (pen.Attributes?.GetNamedItem("dashStyle")?.Value == "dash")
                    {
                        dashStyle = "dash";
                    }
                    else if (pen.Attributes?.GetNamedItem("dashStyle")?.Value == "dot")
                    {
                        dashStyle = "dot";
                    }
                    else if (pen.Attributes?.GetNamedItem("dashStyle")?.Value == "dashDot")
                    {
                        dashStyle = "dashDot";
                    }
                    else if (pen.Attributes?.GetNamedItem("dashStyle")?.Value == "dashDotDot")
                    {
                        dashStyle = "dashDotDot";
                    }
                    else
                    {
                        throw new Exception("Cannot resolve 'dashStyle' " + pen.Attributes?.GetNamedItem("dashStyle")?.Value);
                    }
                }
                if (color == null || width == null || dashStyle == null)
                {
                    if (pen.Attributes?.GetNamedItem("ref") != null)
                    {
                        // Defer to reference pen
                        BoxPen reference = BoxPenFromXml(XmlHelpers.FindMatchingAppearanceNode(pen, "pen"));
                        color = color ?? reference.Paint.Color;
                        // The referenced width has already been multiplied by Density, so it is
                        // taken as is.
                        width = width ?? reference.Width;
                        dashStyle = dashStyle ?? reference.DashStyle;
                    }
                }
                if (color == null)
                {
                    throw new Exception("Cannot resolve 'color'");
                }
                if (width == null)
                {
                    throw new Exception("Cannot resolve 'size'");
                }
                if (dashStyle == null)
                {
                    dashStyle = "solid";
                }
                BoxPen result;
                result = new BoxPen(color.Value, width.Value, dashStyle);
                if (result == null)
                {
                    throw new Exception("Unexpected error creating pen");
                }
                if (pen.Attributes?.GetNamedItem("ID") != null)
                {
                    _pens[pen.Attributes?.GetNamedItem("ID")?.Value] = result;
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom pen(" + pen?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// A brush is either a solid brush from its color child or, when there is no color child,
        /// the brush of its ref node itself. The color child takes precedence over ref, and a brush
        /// with neither throws.
        /// </summary>
        private BoxBrush BoxBrushFromXml(XmlNode brush)
        {
            try
            {
                if (brush == null)
                {
                    throw new Exception("Cannot resolve brush reference");
                }
                if (brush.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_brushes.ContainsKey(brush.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _brushes[brush.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                Android.Graphics.Color? color = null;
                XmlNode colorNode = brush.SelectSingleNode("color");
                if (colorNode != null)
                {
                    color = BoxColorFromXml(colorNode);
                    if (color == null)
                    {
                        throw new Exception("Cannot resolve 'color'");
                    }
                }
                BoxBrush result = null;
                if (color != null)
                {
                    result = new BoxSolidBrush(color.Value);
                }
                else if (brush.Attributes?.GetNamedItem("ref") != null)
                {
                    result = BoxBrushFromXml(XmlHelpers.FindMatchingAppearanceNode(brush, "brush"));
                }
                if (result == null)
                {
                    throw new Exception("Cannot resolve 'color'");
                }
                if (brush.Attributes?.GetNamedItem("ID") != null)
                {
                    _brushes[brush.Attributes?.GetNamedItem("ID")?.Value] = result;
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom brush(" + brush?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }

        /// <summary>
        /// Builds the full DrawProps for a style element, cached by ID in _drawProps. Fonts,
        /// brushes, pens and a scale come from child elements, and padding is an attribute
        /// multiplied by Density. Defaults apply in a fixed order: first local defaults from
        /// sibling values, then ref fills what is still missing, then borderBrush, borderPen and
        /// highlightBrush fall back to foreBrush, forePen and backBrush. All ten values must end up
        /// non-null.
        /// </summary>
        private DrawProps DrawPropsFromXml(XmlNode style)
        {
            try
            {
                if (style == null)
                {
                    throw new Exception("Cannot resolve style reference");
                }
                if (style.Attributes?.GetNamedItem("ID") != null)
                {
                    if (_drawProps.ContainsKey(style.Attributes?.GetNamedItem("ID")?.Value))
                    {
                        return _drawProps[style.Attributes?.GetNamedItem("ID")?.Value];
                    }
                }
                BoxFont normalFont = null;
                BoxFont lightFont = null;
                BoxBrush foreBrush = null;
                BoxBrush backBrush = null;
                BoxBrush borderBrush = null;
                BoxBrush highlightBrush = null;
                BoxPen forePen = null;
                BoxPen borderPen = null;
                float? padding = null;
                Scale matchScale = null;
                XmlNode lightFontNode = style.SelectSingleNode("integerFont");
                if (lightFontNode != null)
                {
                    // The integerFont element fills lightFont. Without it, lightFont falls back to
                    // normalFont.
                    lightFont = BoxFontFromXml(lightFontNode);
                    if (lightFont == null)
                    {
                        throw new Exception("Cannot resolve 'integerFont'");
                    }
                }
                XmlNode normalFontNode = style.SelectSingleNode("normalFont");
                if (normalFontNode != null)
                {
                    normalFont = BoxFontFromXml(normalFontNode);
                    if (normalFont == null)
                    {
                        throw new Exception("Cannot resolve 'normalFont'");
                    }
                    lightFont = lightFont ?? normalFont;
                }
                XmlNode foreBrushNode = style.SelectSingleNode("foreBrush");
                if (foreBrushNode != null)
                {
                    foreBrush = BoxBrushFromXml(foreBrushNode);
                    if (foreBrush == null)
                    {
                        throw new Exception("Cannot resolve 'foreBrush'");
                    }
                }
                XmlNode forePenNode = style.SelectSingleNode("forePen");
                if (forePenNode != null)
                {
                    forePen = BoxPenFromXml(forePenNode);
                    if (forePen == null)
                    {
                        throw new Exception("Cannot resolve 'forePen'");
                    }
                    // Worked case: a style with a forePen and a ref gets its foreBrush from the
                    // forePen's color, not from the referenced style, because this default is
                    // applied before the ref step.
                    foreBrush = foreBrush ?? new BoxSolidBrush(forePen.Paint.Color);
                }
                XmlNode borderBrushNode = style.SelectSingleNode("borderBrush");
                if (borderBrushNode != null)
                {
                    borderBrush = BoxBrushFromXml(borderBrushNode);
                    if (borderBrush == null)
                    {
                        throw new Exception("Cannot resolve 'borderBrush'");
                    }
                }
                XmlNode borderPenNode = style.SelectSingleNode("borderPen");
                if (borderPenNode != null)
                {
                    borderPen = BoxPenFromXml(borderPenNode);
                    if (borderPen == null)
                    {
                        throw new Exception("Cannot resolve 'borderPen'");
                    }
                    // Likewise, a borderPen supplies borderBrush before ref is consulted.
                    borderBrush = borderBrush ?? new BoxSolidBrush(borderPen.Paint.Color);
                }
                XmlNode backBrushNode = style.SelectSingleNode("backBrush");
                if (backBrushNode != null)
                {
                    backBrush = BoxBrushFromXml(backBrushNode);
                    if (backBrush == null)
                    {
                        throw new Exception("Cannot resolve 'backBrush'");
                    }
                }
                XmlNode highlightBrushNode = style.SelectSingleNode("highlightBrush");
                if (highlightBrushNode != null)
                {
                    highlightBrush = BoxBrushFromXml(highlightBrushNode);
                    if (highlightBrush == null)
                    {
                        throw new Exception("Cannot resolve 'highlightBrush'");
                    }
                }
                if (style.Attributes?.GetNamedItem("padding") != null)
                {
                    try
                    {
                        padding = float.Parse(style.Attributes?.GetNamedItem("padding")?.Value, System.Globalization.CultureInfo.InvariantCulture) * BoxGraphics.Density;
                    }
                    catch
                    {
                    }
                    if (padding == null)
                    {
                        throw new Exception("Cannot resolve 'padding' " + style.Attributes?.GetNamedItem("padding")?.Value);
                    }
                }
                XmlNode scaleNode = style.SelectSingleNode("scale");
                if (scaleNode != null)
                {
                    matchScale = ScaleFromXml(scaleNode);
                    if (matchScale == null)
                    {
                        throw new Exception("Cannot resolve 'scale'");
                    }
                }
                if (normalFont == null || lightFont == null || foreBrush == null || backBrush == null || borderBrush == null || forePen == null || borderPen == null || highlightBrush == null || padding == null || matchScale == null)
                {
                    if (style.Attributes?.GetNamedItem("ref") != null)
                    {
                        // Defer to reference style
                        DrawProps reference = DrawPropsFromXml(XmlHelpers.FindMatchingAppearanceNode(style, "style"));
                        normalFont = normalFont ?? reference.BoxFont;
                        lightFont = lightFont ?? reference.LightFont;
                        foreBrush = foreBrush ?? reference.ForeBrush;
                        backBrush = backBrush ?? reference.BackBrush;
                        borderBrush = borderBrush ?? reference.BorderBrush;
                        forePen = forePen ?? reference.ForePen;
                        borderPen = borderPen ?? reference.BorderPen;
                        highlightBrush = highlightBrush ?? reference.HighlightBrush;
                        padding = padding ?? reference.Padding;
                        matchScale = matchScale ?? reference.MatchScale;
                    }
                }
                // These last defaults run after ref, so a referenced style's border and highlight
                // take priority over this style's own fore and back values.
                borderBrush = borderBrush ?? foreBrush;
                borderPen = borderPen ?? forePen;
                highlightBrush = highlightBrush ?? backBrush;
                if (normalFont == null)
                {
                    throw new Exception("Cannot resolve 'normalFont'");
                }
                if (lightFont == null)
                {
                    throw new Exception("Cannot resolve 'integerFont'");
                }
                if (foreBrush == null)
                {
                    throw new Exception("Cannot resolve 'foreBrush'");
                }
                if (backBrush == null)
                {
                    throw new Exception("Cannot resolve 'backBrush'");
                }
                if (borderBrush == null)
                {
                    throw new Exception("Cannot resolve 'borderBrush'");
                }
                if (forePen == null)
                {
                    throw new Exception("Cannot resolve 'forePen'");
                }
                if (borderPen == null)
                {
                    throw new Exception("Cannot resolve 'borderPen'");
                }
                if (highlightBrush == null)
                {
                    throw new Exception("Cannot resolve 'highlightBrush'");
                }
                if (padding == null)
                {
                    throw new Exception("Cannot resolve 'padding'");
                }
                if (matchScale == null)
                {
                    throw new Exception("Cannot resolve 'scale'");
                }
                DrawProps result = DrawProps.Create(normalFont, lightFont, foreBrush, backBrush, borderBrush, forePen, borderPen, highlightBrush, padding.Value, matchScale);
                if (result == null)
                {
                    throw new Exception("Unexpected error creating style");
                }
                if (style.Attributes?.GetNamedItem("ID") != null)
                {
                    _drawProps[style.Attributes?.GetNamedItem("ID")?.Value] = result;
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\n\tfrom style(" + style?.Attributes?.GetNamedItem("ID")?.Value + ")");
            }
        }
        #endregion
        #region Non-Public Members
        private XmlDocument _layout;
        private XmlDocument _state;
        private StackBox _stack;
        private MacroBox _macro;
        /// <summary>
        /// Buttons with onPanel or onFoldaway links, keyed by button. ProcessButton fills it and
        /// PostProcessPanelButtons resolves it.
        /// </summary>
        private Dictionary<ButtonBox, XmlNode> _postProcessPanelButtons = new Dictionary<ButtonBox, XmlNode>();
        /// <summary>
        /// Static, so scales registered by ID persist across builders. ScaleFromXml fills it and
        /// ProcessScaleBehavior reads it.
        /// </summary>
        private static Dictionary<string, Scale> _scale = new Dictionary<string, Scale>();
        /// <summary>
        /// Every Scale that ScaleFromXml returned, kept for ResetReferenceScales; static like
        /// _scale.
        /// </summary>
        private static List<Scale> _rawScales = new List<Scale>();
        /// <summary>
        /// Per-builder caches keyed by ID. Each FromXml method checks its cache before parsing and
        /// writes the result after.
        /// </summary>
        private Dictionary<string, Android.Graphics.Color> _colors = new Dictionary<string, Android.Graphics.Color>();
        private Dictionary<string, BoxFont> _fonts = new Dictionary<string, BoxFont>();
        private Dictionary<string, BoxPen> _pens = new Dictionary<string, BoxPen>();
        private Dictionary<string, BoxBrush> _brushes = new Dictionary<string, BoxBrush>();
        /// <summary>
        /// Caches every parsed style by ID, including styles reached only through ref.
        /// </summary>
        private Dictionary<string, DrawProps> _drawProps = new Dictionary<string, DrawProps>();
        /// <summary>
        /// Styles found by ProcessStyles. FindDrawProps and the stack and macro style attributes
        /// look names up in this table.
        /// </summary>
        private Dictionary<string, DrawProps> _styles = new Dictionary<string, DrawProps>();
        /// <summary>
        /// One namespace for layout boxes with IDs and for constants. StoreNamedBox and
        /// ConstantPush fill it, every ref lookup uses it, and _persist holds the same dictionary.
        /// </summary>
        private Dictionary<string, Box> _namedBoxes = new Dictionary<string, Box>();
        /// <summary>
        /// The selection at entry to each running function or subroutine, innermost on top.
        /// wasSelected reads the top entry.
        /// </summary>
        private Stack<StackItem> _selection = new Stack<StackItem>();
        private BoxLayoutPersist _persist;
        #endregion
    }
}
