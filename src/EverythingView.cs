/*
 * Hosts the calculator's whole box tree in one Android view: it builds the key layout from XML,
 * restores and saves the stack as XML, paints the boxes, and routes touches and hardware keys to
 * the stack or macro box. Constructor is the entry point. It gathers the opened file, the stored
 * layout, the UI state and the app state, asks the user what to do through MessageBox, then calls
 * Initialize, which builds the layout and runs Deserialize. Deserialize reads the MergeDocument
 * and ExternalDocument flags to decide whether to keep current data and whether to alert. OnDraw
 * only paints once Loaded is set, and through a cached bitmap, while GetAppState, GetUIState and
 * Share turn live state back into XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Timers;
using System.Globalization;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Views;

using IrrationalNumber;
using RPNCalculator;

namespace RPNCalculatorAndroid
{
    public class EverythingView : Android.Views.View
    {
        /// <summary>
        /// Written into every saved document. Deserialize refuses any document whose
        /// backwardCompatible attribute is greater than this.
        /// </summary>
        const uint currentVersion = 5;
        /// <summary>
        /// Also the oldest document version Deserialize accepts. With these values a document of
        /// version 2 is refused because 2 &lt; 3, and one that asks for a reader of at least
        /// version 6 is refused because 6 &gt; 5.
        /// </summary>
        const uint backwardCompatibleVersion = 3;

        /// <summary>
        /// Supplied by BoxLayoutMaker in Initialize. It stays null until a layout is built, and
        /// GetUIState returns an empty string in that case.
        /// </summary>
        private BoxLayoutPersist _uiPersist;

        // the main control box
        private Box Everything;
        /// <summary>
        /// Created in the constructor and handed to BoxLayoutMaker. It is the target of stack key
        /// actions and the source and sink of everything Serialize and Deserialize handle.
        /// </summary>
        private StackBox outputBox;
        private MacroBox macroBox;

        /// <summary>
        /// Non-null only while the loading dialog is up. OnDraw dismisses it after the first real
        /// paint and sets it back to null, so ShowWaitCursor never opens a second dialog over the
        /// first.
        /// </summary>
        private Android.App.ProgressDialog dialog = null;

        /// <summary>
        /// One-shot timer. Each incremental paint rearms it, and when it fires it forces one full
        /// repaint of the cached bitmap.
        /// </summary>
        private System.Timers.Timer _fullRefreshTimer;

        /// <summary>
        /// Writes root (carrying both version numbers), then a stack element with the console text,
        /// mode, number format and scroll offset, followed by statistics, the LastX and Memory
        /// registers, and every stack item. Macro mode is cancelled first so that its state is not
        /// left half-entered. If outputBox is null, nothing at all is written.
        /// </summary>
        private void Serialize(XmlWriter x)
        {
            if (outputBox == null) return;
            if (macroBox?.MacroMode ?? false) MacroBox.Cancel(macroBox);

            x.WriteStartDocument();

            x.WriteStartElement("root");
            x.WriteAttributeString("version", currentVersion.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("backwardCompatible", backwardCompatibleVersion.ToString(CultureInfo.InvariantCulture));

            x.WriteStartElement("stack");
            x.WriteAttributeString("console", outputBox.Console.Text);
            x.WriteAttributeString("scientific", outputBox.IsScientific.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("base", outputBox.ModeBaseRaw.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("bits", outputBox.ModeBitsRaw.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("numberFormat", ((uint)outputBox.NumberFormat).ToString());
            x.WriteAttributeString("scroll", outputBox.ScrollOffset.ToString(CultureInfo.InvariantCulture));

            MathStatistics.Serialize(x);

            // LastX and Memory get their own elements only when set. Deserialize treats a missing
            // element as leaving the register alone.
            if (outputBox.LastX != null)
            {
                x.WriteStartElement("LastX");
                MathValue.SerializeIrrational(outputBox.LastX.Results.Value, x, true);
                x.WriteEndElement();
            }

            if (outputBox.Memory != null)
            {
                x.WriteStartElement("Memory");
                MathValue.SerializeIrrational(outputBox.Memory.Results.Value, x, true);
                x.WriteEndElement();
            }

            // Records which part of the selected item is highlighted. The sub-box
            // Child[0].Child[1] is "result", the last child of Results is "alternate", and
            // anything else is "equation". Deserialize maps these same three strings back to the
            // same sub-boxes.
            var SelectedItem = StackItem.GetSelected();
            string SelectedState = "";
            if (SelectedItem != null)
            {
                if (SelectedItem.Results?.Child[0]?.Child[1]?.Selected == true) SelectedState = "result"; else
                if (SelectedItem.Results?.Child.Last()?.Selected == true) SelectedState = "alternate"; else
                    SelectedState = "equation";
            }

            // The items are written inside the still-open stack element, after the registers, so
            // the reader finds them as descendants of stack.
            SerializeStack(x, 1, SelectedItem, SelectedState);

            // Closes stack, and the next end element closes root.
            x.WriteEndElement();

            x.WriteEndElement();

            x.WriteEndDocument();
        }

        /// <summary>
        /// Walks the stack array in display order and emits one element per StackItem child,
        /// skipping non-item children. Each element is named by the item's full type name and
        /// carries its index, its result number format when the result is a MathResult, and the
        /// selection state on the selected item only. Deserialize looks items up by the tag
        /// "RPNCalculator.StackItem", so only items whose type name matches are read back.
        /// </summary>
        private void SerializeStack(XmlWriter x, uint count, StackItem selectedItem, string selectedState)
        {
            BoxStackArray stackBox = outputBox.Child as BoxStackArray;

            for (int i = 0; i < stackBox.Count; i++)
            {
                if (stackBox[i] is StackItem item)
                {
                    x.WriteStartElement(item.GetType().FullName);
                    x.WriteAttributeString("index", i.ToString(CultureInfo.InvariantCulture));

                    // The per-item format is stored as a decimal integer ("D") so that Deserialize
                    // can parse it with uint.TryParse and cast it back to the enum.
                    if (item.Results is MathResult res) x.WriteAttributeString("numberFormat", res.Format.ToString("D"));
                    if (item == selectedItem) x.WriteAttributeString("selected", selectedState);

                    // The equation is cloned. When the original is one of the conversion or store
                    // kinds below, the clone is wrapped again in a new instance of that kind,
                    // built with the stack's equation drawing properties, so the serialized form
                    // keeps that kind. Any other equation is serialized as the plain clone.
                    MathValue Eq = item.Equation.Clone();

                    if (item.Equation is MathFactor) Eq = new MathFactor(Eq, item.Equation.Value as IrrationalNumber.IrrationalPrimeFactorization, StackBox.EquationDrawProps);
                    if (item.Equation is MathToDMS) Eq = new MathToDMS(Eq, StackBox.EquationDrawProps);
                    if (item.Equation is MathToMagnitudePhase) Eq = new MathToMagnitudePhase(Eq, StackBox.EquationDrawProps);
                    if (item.Equation is MathToMagnitudePhaseD) Eq = new MathToMagnitudePhaseD(Eq, StackBox.EquationDrawProps);
                    if (item.Equation is MathMemoryStore) Eq = new MathMemoryStore(Eq, StackBox.EquationDrawProps);
                    // A variable store also needs its target variable, taken from the original's
                    // RHS. If the RHS is not a MathVariable, null is passed.
                    if (item.Equation is MathVariableStore) Eq = new MathVariableStore(Eq, (item.Equation as MathVariableStore)?.RHS as MathVariable, StackBox.EquationDrawProps);

                    // The equation becomes the item element's child; Deserialize reads it back as
                    // node.FirstChild.
                    Eq.Serialize(x);
                    x.WriteEndElement(); // "RPNCalculator.StackItem"
                }
            }
        }

        /// <summary>
        /// Checks version compatibility, then, unless merging, clears the stack and statistics. It
        /// restores mode, registers and items, and finally restores number format, scroll, console
        /// and selection, in that order. Nothing is cleared until the version checks pass, so a
        /// refused document leaves the current stack untouched.
        /// </summary>
        private void Deserialize(XmlDocument document)
        {
            var root = document["root"];

            // A missing attribute defaults to "1". A document with no root or no version therefore
            // counts as version 1 and is refused as deprecated, since 1 < 3. A non-numeric value
            // makes uint.Parse throw out of this method.
            uint version = uint.Parse(root?.Attributes?.GetNamedItem("version")?.Value ?? "1", CultureInfo.InvariantCulture);
            uint backwardCompatibleFromVersion = uint.Parse(root?.Attributes?.GetNamedItem("backwardCompatible")?.Value ?? "1", CultureInfo.InvariantCulture);

            // Alerts appear only when ExternalDocument is set. Initialize clears that flag while
            // it loads the stored app state, so a stale saved state is dropped silently.
            if (backwardCompatibleFromVersion > currentVersion)
            {
                // this is a new document that we can't open
                if (ExternalDocument) ShowAlert("Failed to open document", "Document version is newer than app supports\n\n(supported document version = " + currentVersion.ToString() + ", minimum version required = " + backwardCompatibleFromVersion.ToString() + ")");
                return;
            }
            else
                if (version < backwardCompatibleVersion)
            {
                // this is an old document that cannot be opened
                if (ExternalDocument) ShowAlert("Failed to open document", "Document version has been deprecated\n\n(document version = " + version.ToString() + ", minimum supported version = " + backwardCompatibleVersion.ToString() + ")");
                return;
            }

            if (!MergeDocument) StackBox.ClearStack(outputBox);

            var stack = root["stack"];

            string console = stack?.Attributes?.GetNamedItem("console")?.Value;
            string scientific = stack?.Attributes?.GetNamedItem("scientific")?.Value;
            string _base = stack?.Attributes?.GetNamedItem("base")?.Value;
            string bits = stack?.Attributes?.GetNamedItem("bits")?.Value;
            string scroll = stack?.Attributes?.GetNamedItem("scroll")?.Value;
            string numberFormat = stack?.Attributes?.GetNamedItem("numberFormat")?.Value;

            // When merging, the document's statistics are added on top of the existing ones
            // instead of replacing them.
            if (!MergeDocument) MathStatistics.ClearStatistics(outputBox);
            MathStatistics.Deserialize(outputBox, stack);

            // The console is blanked before the mode calls, which can print to it, and only
            // restored at the very end. This way the saved console text survives instead of being
            // replaced by mode messages.
            outputBox.Console.Text = "";
            if (int.TryParse(_base, out int modeBase)) outputBox.ModeBaseRaw = modeBase;
            if (int.TryParse(bits, out int modeBits)) outputBox.ModeBitsRaw = modeBits;
            // The mode is chosen only when scientific parses as a bool. Scientific wins; otherwise
            // the base parsed above selects binary for 2 and hex for 16, and anything else,
            // including a missing base (modeBase 0), selects decimal. Example: scientific="False"
            // with base="16" calls ModeHex.
            if (bool.TryParse(scientific, out bool isScientific)) (isScientific ? StackBox.ModeScientific : modeBase == 2 ? StackBox.ModeBin : modeBase == 16 ? StackBox.ModeHex : StackBox.ModeDec)(outputBox);

            // The registers are restored only when replacing the stack, so a merge keeps the
            // user's current LastX and Memory.
            if (!MergeDocument)
            {
                try
                {
                    // Each LastX element overwrites the previous one, so the last one wins. If a
                    // value fails to deserialize, the empty catch leaves the register as it was
                    // and loading carries on.
                    foreach (XmlElement node in stack.GetElementsByTagName("LastX"))
                    {
                        var eq = new MathAtom(MathValue.DeserializeIrrational(node, true), StackBox.EquationDrawProps);
                        var res = new MathResult(eq.Value, outputBox, StackBox.ResultsDrawProps);
                        outputBox.LastX = new StackItem(eq, res);
                    }
                }
                catch
                {
                }
                try
                {
                    foreach (XmlElement node in stack.GetElementsByTagName("Memory"))
                    {
                        // Memory is rebuilt wrapped in MathMemoryStore, matching how the stored
                        // value is shown as a store operation.
                        var eq = new MathMemoryStore(new MathAtom(MathValue.DeserializeIrrational(node, true), StackBox.EquationDrawProps), StackBox.EquationDrawProps);
                        var res = new MathResult(eq.Value, outputBox, StackBox.ResultsDrawProps);
                        outputBox.Memory = new StackItem(eq, res);
                    }
                }
                catch
                {
                }
            }

            // GetElementsByTagName searches all descendants in document order, so items are pushed
            // back in the order Serialize wrote them.
            XmlNodeList nodes = stack.GetElementsByTagName("RPNCalculator.StackItem");
            StackItem SelectedItem = null;
            MathBox Selection = null;

            foreach (XmlNode node in nodes)
            {
                // Each item is deserialized inside its own timeout scope. EndScope is still
                // reached when the item throws, because the catch below is inside and empty.
                TimeoutTimer.BeginScope(true);

                // An item's own number format is applied to the stack before its value is rebuilt,
                // so its result is built in that format. The stack-wide format from the stack
                // element is applied again after the loop.
                if (uint.TryParse(node.Attributes?.GetNamedItem("numberFormat")?.Value, out uint format)) outputBox.NumberFormat = (MathResult.NumberFormat)format;

                try
                {
                    // The code then reads the new item back through Peek, so the deserialized
                    // value is expected to land on top of the stack. If several items carry a
                    // selected attribute, the last one wins.
                    MathValue.Deserialize(node.FirstChild, outputBox);
                    switch (node?.Attributes?.GetNamedItem("selected")?.Value)
                    {
                        case "equation":
                            SelectedItem = outputBox.Peek;
                            Selection = outputBox.Peek.Equation;
                            break;
                        case "result":
                            SelectedItem = outputBox.Peek;
                            Selection = outputBox.Peek.Results.Child[0].Child[1];
                            break;
                        case "alternate":
                            SelectedItem = outputBox.Peek;
                            Selection = outputBox.Peek.Results.Child.Last();
                            break;
                    }
                }
                catch
                {
                }

                TimeoutTimer.EndScope();
            }

            // The stack-wide number format is restored after all items, replacing whatever the
            // last item's own format set.
            if (uint.TryParse(numberFormat, out uint _NumberFormat)) outputBox.NumberFormat = (MathResult.NumberFormat)_NumberFormat;

            float ScrollOffset;
            // Parsed with the invariant culture to match how Serialize wrote it, so a
            // comma-decimal locale does not break the value.
            if (float.TryParse(scroll, NumberStyles.Float, CultureInfo.InvariantCulture, out ScrollOffset)) outputBox.ScrollOffset = ScrollOffset;

            outputBox.Console.Text = console ?? "";

            // The item is marked first and its sub-box second.
            if (SelectedItem != null) SelectedItem.Selected = true;
            if (Selection != null) Selection.Selected = true; // Important: this must be last!
        }

        /// <summary>
        /// Binds this view as the boxes' parent control, then builds the layout from the file if it
        /// has /root/layout, otherwise from the stored layout and UI state. Next it loads stack
        /// data, then number format and mode. The layout build sits outside the try, so a bad
        /// layout throws to the caller; failures after it are swallowed. Every path that does not
        /// throw returns true.
        /// </summary>
        public bool Initialize(XmlDocument fromFile, XmlDocument layoutFromRegistry, XmlDocument layoutStateFromRegistry, XmlDocument stackStateFromRegistry)
        {
            // Must come before the layout is built, because the following code and the Share and
            // OpenFile actions reach this view through Box.ParentControl.
            Box.BindControl(this);

            XmlDocument layoutFile = null;
            XmlDocument stackFile = null;
            bool? portrait = null;

            if (fromFile != null)
            {
                // Check whether this file contains layout information ...
                if (fromFile.SelectSingleNode("/root/layout") != null)
                {
                    layoutFile = fromFile;
                    Box.ParentControl.ExternalDocument = true;
                    // The file document is passed twice, as both the layout source and the layout
                    // state source.
                    BoxLayoutMaker layoutMaker = new BoxLayoutMaker(fromFile, layoutFile, outputBox, macroBox);
                    Everything = layoutMaker.Build();
                    _uiPersist = layoutMaker.Persist;
                    macroBox.EnterMacroMode += MacroBox_EnterMacroMode;
                    macroBox.ExitMacroMode += MacroBox_ExitMacroMode;
                    portrait = layoutMaker.Portrait;
                }

                // ... and whether it contains stack information
                if (fromFile.SelectSingleNode("/root/stack") != null)
                {
                    stackFile = fromFile;
                    Box.ParentControl.ExternalDocument = true;
                }
            }
            // With no layout in the file, or no file at all, the stored or bundled layout is built
            // together with its saved UI state.
            if (Everything == null)
            {
                BoxLayoutMaker layoutMaker = new BoxLayoutMaker(layoutFromRegistry, layoutStateFromRegistry, outputBox, macroBox);
                Everything = layoutMaker.Build();
                _uiPersist = layoutMaker.Persist;
                macroBox.EnterMacroMode += MacroBox_EnterMacroMode;
                macroBox.ExitMacroMode += MacroBox_ExitMacroMode;
                portrait = layoutMaker.Portrait;
            }

            try
            {
                // If the user has handed us a stack file with the current layout file, then load it now
                if (MergeDocument || stackFile == null)
                {
                    MergeDocument = false;
                    ExternalDocument = false;
                    Deserialize(stackStateFromRegistry);
                    MergeDocument = outputBox.Count > 0;
                    ExternalDocument = true;
                }
                if (stackFile != null) Deserialize(stackFile);


                // Number format priority: the opened file's layout attribute, then the stored
                // stack state, then the stored layout. The first one present is used.
                string NumberFormat = fromFile?.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("numberFormat")?.Value;
                if (NumberFormat == null) NumberFormat = stackStateFromRegistry?.SelectSingleNode("/root/stack")?.Attributes?.GetNamedItem("numberFormat")?.Value ??
                    layoutFromRegistry?.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("numberFormat")?.Value;

                if (NumberFormat != null && uint.TryParse(NumberFormat, out uint _NumberFormat)) outputBox.NumberFormat = (MathResult.NumberFormat)_NumberFormat;

                // Then, and only then, try to set the initial base and bitdepth. We really don't want to do this if the layout is by default in a different mode than what the user left it in.
                string _base = fromFile?.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("base")?.Value;
                string bits = fromFile?.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("bits")?.Value;
                string scientific = fromFile?.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("scientific")?.Value;
                // Any value other than a case-insensitive "false", including a missing attribute,
                // takes the silent path that sets the raw fields. Example: base="16" with no
                // scientific attribute sets ModeBaseRaw to 16 without printing. Only an explicit
                // "false" uses the Mode functions. Values not in the listed strings are ignored in
                // both branches.
                if (scientific?.ToUpperInvariant() != false.ToString(CultureInfo.InvariantCulture).ToUpperInvariant())
                {
                    // Set the mode directly, don't bother calling the ModeXXX functions, because those will output to the console. We don't want to output a message until things are drawn, else the console will be discarded.
                    if (_base == "2") outputBox.ModeBaseRaw = 2;
                    if (_base == "10") outputBox.ModeBaseRaw = 10;
                    if (_base == "16") outputBox.ModeBaseRaw = 16;
                    if (bits == "1") outputBox.ModeBitsRaw = 1;
                    if (bits == "8") outputBox.ModeBitsRaw = 8;
                    if (bits == "16") outputBox.ModeBitsRaw = 16;
                    if (bits == "32") outputBox.ModeBitsRaw = 32;
                    if (bits == "64") outputBox.ModeBitsRaw = 64;
                    if (scientific?.ToUpperInvariant() == true.ToString(CultureInfo.InvariantCulture).ToUpperInvariant()) StackBox.ModeScientific(outputBox);
                }
                else
                {
                    // This branch runs only when the layout explicitly says scientific is false,
                    // and each call may print a mode message to the console.
                    if (_base == "2") StackBox.ModeBin(outputBox);
                    if (_base == "10") StackBox.ModeDec(outputBox);
                    if (_base == "16") StackBox.ModeHex(outputBox);
                    if (bits == "1") StackBox.ModeBool(outputBox);
                    if (bits == "8") StackBox.ModeByte(outputBox);
                    if (bits == "16") StackBox.ModeWord(outputBox);
                    if (bits == "32") StackBox.ModeDword(outputBox);
                    if (bits == "64") StackBox.ModeQword(outputBox);
                }
            }
            catch
            {
            }

            // The orientation comes from whichever layout was built. It is applied after loading,
            // and only when the layout specified one.
            if (portrait.HasValue) SetPortrait((bool)portrait);

            return true;
        }

        /// <summary>
        /// When true, Deserialize shows an alert for documents it refuses on version grounds.
        /// </summary>
        public bool ExternalDocument { get; set; }

        /// <summary>
        /// When true, Deserialize adds to the current stack and statistics and keeps LastX and
        /// Memory, instead of clearing them first.
        /// </summary>
        public bool MergeDocument { get; set; }
        /// <summary>
        /// True when there is anything a load could overwrite: stack items or statistics data.
        /// </summary>
        public bool PromptMerge { get { return outputBox.Count > 0 || MathStatistics.HasData; } }

        /// <summary>
        /// The macro box's enter and exit events drive MacroMode, which OnKeyUp consults to decide
        /// where each key goes.
        /// </summary>
        void MacroBox_ExitMacroMode()
        {
            MacroMode = false;
        }

        void MacroBox_EnterMacroMode()
        {
            MacroMode = true;
        }

        /// <summary>
        /// Loaded gates OnDraw: until Constructor sets it, only the last cached bitmap is shown.
        /// </summary>
        public bool Initialized { get; private set; }
        public bool Loaded { get; set; }

        /// <summary>
        /// Creates only the timer, the stack box and the macro box. The layout tree stays null
        /// until Constructor runs Initialize, and OnDraw and OnTouchEvent do nothing with boxes
        /// until then.
        /// </summary>
        public EverythingView(Android.Content.Context context)
            : base(context)
        {
            Initialized = false;
            Loaded = false;

            if (Initialized) return;            

            _fullRefreshTimer = new System.Timers.Timer();
            _fullRefreshTimer.Elapsed += _fullRefreshTimer_Elapsed;
            // System.Timers intervals are in milliseconds; OnDraw sets the interval to 2500 before
            // each start.
            _fullRefreshTimer.Interval = 2.5;
            // With AutoReset off, the timer fires once each time it is enabled, so a new
            // incremental paint is needed to schedule another full refresh.
            _fullRefreshTimer.AutoReset = false;

            // the stack list display box
            outputBox = new StackBox();
            // the macro buttons
            macroBox = new MacroBox(outputBox);
        }

        /// <summary>
        /// Shows an indeterminate, non-cancelable "Loading..." dialog, or does nothing if one is
        /// already up. NotFocusable keeps the dialog window from taking input focus. OnDraw
        /// dismisses it.
        /// </summary>
        public void ShowWaitCursor(Android.Content.Context context)
        {
            if (dialog != null)
            {
                return;
            }

            dialog = new ProgressDialog(context);
            dialog.SetMessage("Loading...");
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            dialog.Window.SetFlags(WindowManagerFlags.NotFocusable, WindowManagerFlags.NotFocusable);
            dialog.Show();
        }

        /// <summary>
        /// Returns the Serialize output as a string. Constructor stores it under the AppState
        /// preference when installing a new layout.
        /// </summary>
        public string GetAppState()
        {
            using (var stringwriter = new System.IO.StringWriter())
            {
                using (var writer = XmlWriter.Create(stringwriter))
                {
                    Serialize(writer);
                    writer.Flush();
                    // The string is read after Flush but before the writer is disposed, so
                    // everything written by Serialize is already in the builder.
                    return stringwriter.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// Wraps the layout's persisted UI state in a root element. The result is empty when no
        /// layout has been built. Constructor reads the UIState preference back into the document
        /// passed to BoxLayoutMaker.
        /// </summary>
        public string GetUIState()
        {
            if (_uiPersist == null) return "";

            using (var stringwriter = new System.IO.StringWriter())
            {
                using (var writer = XmlWriter.Create(stringwriter))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("root");
                    _uiPersist.Write(writer);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    return stringwriter.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the view is redrawn with PostInvalidate
        /// rather than Invalidate. Setting NeedsFullInvalidate first sends the next OnDraw down the
        /// full repaint path.
        /// </summary>
        private void _fullRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Box.NeedsFullInvalidate = true;
            PostInvalidate(); // Make sure full refresh actually occurs for eink
        }

        public void BeginInvoke(Action x)
        {
            InvokeHelper.Invoke(x);
        }

        /// <summary>
        /// Offscreen copy of the whole view. It is kept across loads so the previous image can be
        /// shown while Loaded is false.
        /// </summary>
        Bitmap _cachedBitmap;
        // the rendering routine
        protected override void OnDraw(Canvas canvas)
        {
            // Before loading finishes, the last cached image is shown as-is, if there is one.
            if (!Loaded)
            {
                base.OnDraw(canvas);
                if (_cachedBitmap != null) canvas.DrawBitmap(_cachedBitmap, 0, 0, new Paint());
                return;
            }

            if (Everything == null) return;

            // Incremental path, used when the cache matches the canvas size and no full repaint is
            // pending. Only invalidated boxes are redrawn into the cache, which is then copied
            // out, and the one-shot timer is armed so that 2.5 s later one full repaint follows.
            // Example: rotating the screen changes the canvas size and forces the full path.
            if ((_cachedBitmap != null) && (_cachedBitmap.Width == canvas.Width) && (_cachedBitmap.Height == canvas.Height) && !Box.NeedsFullInvalidate)
            {
                Box.PaintInvalidated(new BoxGraphics(new Canvas(_cachedBitmap)));
                canvas.DrawBitmap(_cachedBitmap, 0, 0, new Paint());
                _fullRefreshTimer.Interval = 2500;
                _fullRefreshTimer.Enabled = true;
            }
            else
            {
                // Full path: a fresh 16-bit RGB565 bitmap with no alpha, a layout pass sized to
                // the canvas, a paint of every box, then the full-invalidate flag is cleared.
                _cachedBitmap = Bitmap.CreateBitmap(canvas.Width, canvas.Height, Bitmap.Config.Rgb565);
                BoxGraphics g = new BoxGraphics(new Canvas(_cachedBitmap));
                Everything.PrePaint(g, new BoxSizeF(canvas.Width, canvas.Height));
                Everything.Paint(g);
                canvas.DrawBitmap(_cachedBitmap, 0, 0, new Paint());
                Box.OnFullInvalidate();
                Box.NeedsFullInvalidate = false;
            }

            // The dialog is only dismissed from here, after Loaded is set and the layout exists,
            // so it stays up until real content has been painted.
            if (dialog != null)
            {
                dialog.Dismiss();
                dialog = null;
                // Clear any mouse clicks the user might have done
                // While we were loading
                CancelPendingInputEvents();
            }
        }

        /// <summary>
        /// Pan deltas are origin minus current position. Example: a touch down at y=500 that moves
        /// to y=420 reports a y delta of +80.
        /// </summary>
        public event EventHandler<MouseDeltaArgs> OnPan;
        public event EventHandler<MouseDeltaArgs> OnPanEnd;

        /// <summary>
        /// Event time of the last Down. Up compares against it to tell a tap from a long press.
        /// </summary>
        long _mouseDownTime;

        /// <summary>
        /// Origin of the current touch, set on Down and used by every later Move and Up.
        /// </summary>
        float _ox, _oy;
        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            if (e == null) return base.OnTouchEvent(e);
            if (Everything == null) return base.OnTouchEvent(e);

            try
            {
                // Returning true on Down is what makes Android deliver the following Move and Up
                // events to this view.
                if (e.Action == Android.Views.MotionEventActions.Down)
                {
                    _ox = e.GetX();
                    _oy = e.GetY();
                    _mouseDownTime = e.EventTime;
                    Everything.MouseDown(_ox, _oy);
                    return true;
                }
                else
                    if (e.Action == Android.Views.MotionEventActions.Move)
                    OnPan?.Invoke(this, new MouseDeltaArgs(_ox - e.GetX(), _oy - e.GetY()));

                if (e.Action == Android.Views.MotionEventActions.Up)
                {
                    OnPanEnd?.Invoke(this, new MouseDeltaArgs(_ox - e.GetX(), _oy - e.GetY()));

                    Everything.MouseUp();
                    // A tap counts as a click only when released before the long-press timeout and
                    // within 30 density-independent pixels of the origin on each axis. Example: at
                    // density 2 the limit is 60 px. The haptic tick is played only when the box
                    // tree reports the click as handled.
                    if (e.EventTime < _mouseDownTime + Android.Views.ViewConfiguration.LongPressTimeout &&
                        Math.Abs(_ox - e.GetX()) < 30 * BoxGraphics.Density &&
                        Math.Abs(_oy - e.GetY()) < 30 * BoxGraphics.Density)
                    {
                        if (Everything.MouseClick(_ox, _oy)) PerformHapticFeedback(Android.Views.FeedbackConstants.VirtualKey);
                    }
                    return true;
                }
            }
            catch
            {
            }
            return base.OnTouchEvent(e);
        }

        private bool _macroMode;
        /// <summary>
        /// Only the macro box event handlers in this class change it, through the protected setter.
        /// </summary>
        public bool MacroMode
        {
            get { return _macroMode; }
            protected set
            {
                _macroMode = value;
            }
        }

        /// <summary>
        /// Keys act on release. Unmodified keys go to the stack, or to the macro box in macro mode.
        /// Shift and Ctrl have small sets of their own. Arithmetic and up/down arrows have no macro
        /// equivalent and are consumed without effect in macro mode. Any other modifier combination
        /// falls through to the final return and is consumed with no action.
        /// </summary>
        public override bool OnKeyUp([Android.Runtime.GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (e.HasNoModifiers)
            {
                switch (keyCode)
                {
                    case Android.Views.Keycode.Num0:
                    case Android.Views.Keycode.Numpad0:
                        if (!MacroMode) StackBox.Digit0(outputBox);
                        else MacroBox.Digit0(macroBox);
                        break;
                    case Android.Views.Keycode.Num1:
                    case Android.Views.Keycode.Numpad1:
                        if (!MacroMode) StackBox.Digit1(outputBox);
                        else MacroBox.Digit1(macroBox);
                        break;
                    case Android.Views.Keycode.Num2:
                    case Android.Views.Keycode.Numpad2:
                        if (!MacroMode) StackBox.Digit2(outputBox);
                        else MacroBox.Digit2(macroBox);
                        break;
                    case Android.Views.Keycode.Num3:
                    case Android.Views.Keycode.Numpad3:
                        if (!MacroMode) StackBox.Digit3(outputBox);
                        else MacroBox.Digit3(macroBox);
                        break;
                    case Android.Views.Keycode.Num4:
                    case Android.Views.Keycode.Numpad4:
                        if (!MacroMode) StackBox.Digit4(outputBox);
                        else MacroBox.Digit4(macroBox);
                        break;
                    case Android.Views.Keycode.Num5:
                    case Android.Views.Keycode.Numpad5:
                        if (!MacroMode) StackBox.Digit5(outputBox);
                        else MacroBox.Digit5(macroBox);
                        break;
                    case Android.Views.Keycode.Num6:
                    case Android.Views.Keycode.Numpad6:
                        if (!MacroMode) StackBox.Digit6(outputBox);
                        else MacroBox.Digit6(macroBox);
                        break;
                    case Android.Views.Keycode.Num7:
                    case Android.Views.Keycode.Numpad7:
                        if (!MacroMode) StackBox.Digit7(outputBox);
                        else MacroBox.Digit7(macroBox);
                        break;
                    case Android.Views.Keycode.Num8:
                    case Android.Views.Keycode.Numpad8:
                        if (!MacroMode) StackBox.Digit8(outputBox);
                        else MacroBox.Digit8(macroBox);
                        break;
                    case Android.Views.Keycode.Num9:
                    case Android.Views.Keycode.Numpad9:
                        if (!MacroMode) StackBox.Digit9(outputBox);
                        else MacroBox.Digit9(macroBox);
                        break;
                    case Android.Views.Keycode.A:
                        if (!MacroMode) StackBox.DigitA(outputBox);
                        else MacroBox.DigitA(macroBox);
                        break;
                    case Android.Views.Keycode.B:
                        if (!MacroMode) StackBox.DigitB(outputBox);
                        else MacroBox.DigitB(macroBox);
                        break;
                    case Android.Views.Keycode.C:
                        if (!MacroMode) StackBox.DigitC(outputBox);
                        else MacroBox.DigitC(macroBox);
                        break;
                    case Android.Views.Keycode.D:
                        if (!MacroMode) StackBox.DigitD(outputBox);
                        else MacroBox.DigitD(macroBox);
                        break;
                    // E doubles as exponent entry when the target is in scientific mode and as hex
                    // digit E otherwise, checked separately for the stack and the macro box.
                    case Android.Views.Keycode.E:
                        if (!MacroMode)
                        {
                            if (outputBox.IsScientific) StackBox.EE(outputBox);
                            else StackBox.DigitE(outputBox);
                        }
                        else
                        {
                            if (macroBox.IsScientific) MacroBox.EE(macroBox);
                            else MacroBox.DigitE(macroBox);
                        }
                        break;
                    case Android.Views.Keycode.F:
                        if (!MacroMode) StackBox.DigitF(outputBox);
                        else MacroBox.DigitF(macroBox);
                        break;
                    // In macro mode, Enter applies the current entry and moves forward, the same
                    // as the right arrow.
                    case Android.Views.Keycode.Enter:
                    case Android.Views.Keycode.Equals:
                    case Android.Views.Keycode.NumpadEnter:
                        if (!MacroMode) StackBox.Enter(outputBox);
                        else MacroBox.ApplyMoveForward(macroBox);
                        break;
                    case Android.Views.Keycode.Period:
                    case Android.Views.Keycode.NumpadDot:
                        if (!MacroMode) StackBox.Decimal(outputBox);
                        else MacroBox.Decimal(macroBox);
                        break;
                    case Android.Views.Keycode.Del: // backspace
                        if (!MacroMode) StackBox.Backspace(outputBox);
                        else MacroBox.Backspace(macroBox);
                        break;
                    case Android.Views.Keycode.ForwardDel: // clear input
                        if (!MacroMode) StackBox.Clear(outputBox);
                        else MacroBox.Clear(macroBox);
                        break;
                    // The operators act directly on the stack. In macro mode the key is swallowed,
                    // because the method returns true after the switch.
                    case Android.Views.Keycode.Plus:
                    case Android.Views.Keycode.NumpadAdd:
                        if (!MacroMode) MathAdd.Action(outputBox);
                        break;
                    case Android.Views.Keycode.Slash:
                    case Android.Views.Keycode.NumpadDivide:
                        if (!MacroMode) MathDivide.Action(outputBox);
                        break;
                    case Android.Views.Keycode.Minus:
                    case Android.Views.Keycode.NumpadSubtract:
                        if (!MacroMode) MathSubtract.Action(outputBox);
                        break;
                    case Android.Views.Keycode.NumpadMultiply:
                        if (!MacroMode) MathMultiply.Action(outputBox);
                        break;
                    case Android.Views.Keycode.DpadUp:
                        if (!MacroMode) StackBox.UpArrow(outputBox);
                        break;
                    case Android.Views.Keycode.DpadDown:
                        if (!MacroMode) StackBox.DownArrow(outputBox);
                        break;
                    case Android.Views.Keycode.DpadLeft:
                        if (!MacroMode) StackBox.LeftArrow(outputBox);
                        else MacroBox.DiscardMoveBackward(macroBox);
                        break;
                    case Android.Views.Keycode.DpadRight:
                        if (!MacroMode) StackBox.RightArrow(outputBox);
                        else MacroBox.ApplyMoveForward(macroBox);
                        break;
                    // Back is consumed only to cancel macro mode. Otherwise it goes to the base
                    // view so the activity's normal back handling can run.
                    case Android.Views.Keycode.Back:
                        if (MacroMode) MacroBox.Cancel(macroBox);
                        else return base.OnKeyUp(keyCode, e);
                        break;
                    default:
                        return base.OnKeyUp(keyCode, e);
                }
                return true;
            }
            // These match a US keyboard layout: Shift+8 is '*', Shift+= is '+', and Shift+minus
            // negates.
            if (e.HasModifiers(Android.Views.MetaKeyStates.ShiftOn))
            {
                switch (keyCode)
                {
                    case Android.Views.Keycode.Num8:
                        if (!MacroMode) MathMultiply.Action(outputBox);
                        break;
                    case Android.Views.Keycode.Equals:
                        if (!MacroMode) MathAdd.Action(outputBox);
                        break;
                    case Android.Views.Keycode.Del:
                        if (!MacroMode) StackBox.Clear(outputBox);
                        else MacroBox.Clear(macroBox);
                        break;
                    case Android.Views.Keycode.NumpadSubtract:
                    case Android.Views.Keycode.Minus:
                        if (!MacroMode) MathNegation.Action(outputBox);
                        else MacroBox.Negative(macroBox);
                        break;
                    default:
                        return base.OnKeyUp(keyCode, e);
                }
                return true;
            }
            // Ctrl+Z explodes the top stack item, or steps back in macro mode. Ctrl+Del clears the
            // whole stack and does nothing in macro mode.
            if (e.HasModifiers(Android.Views.MetaKeyStates.CtrlOn))
            {
                switch (keyCode)
                {
                    case Android.Views.Keycode.Z:
                        if (!MacroMode) StackBox.Explode(outputBox);
                        else MacroBox.DiscardMoveBackward(macroBox);
                        break;
                    case Android.Views.Keycode.Del:
                        if (!MacroMode) StackBox.ClearStack(outputBox);
                        break;
                    default:
                        return base.OnKeyUp(keyCode, e);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Switches the activity's requested orientation, but only when it currently requests the
        /// opposite one. If the context is not a MainActivity, the null-conditional comparison is
        /// false and nothing changes.
        /// </summary>
        public void SetPortrait(bool value)
        {
            if (value == true)
            {
                if ((Context as MainActivity)?.RequestedOrientation == Android.Content.PM.ScreenOrientation.Landscape)
                {
                    (Context as MainActivity).RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                    // The current system UI flags are read and the immersive flags are ORed in, so
                    // other flags already set are kept. Changing orientation can bring the system
                    // bars back, and this hides them again.
                    var flags = (int)(Context as Android.App.Activity).Window.DecorView.SystemUiVisibility;
                    flags |= (int)Android.Views.SystemUiFlags.HideNavigation;
                    flags |= (int)Android.Views.SystemUiFlags.Fullscreen;
                    flags |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
                    (Context as Android.App.Activity).Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
                }
            }
            else
            {
                if ((Context as MainActivity)?.RequestedOrientation == Android.Content.PM.ScreenOrientation.Portrait)
                {
                    (Context as MainActivity).RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                    var flags = (int)(Context as Android.App.Activity).Window.DecorView.SystemUiVisibility;
                    flags |= (int)Android.Views.SystemUiFlags.HideNavigation;
                    flags |= (int)Android.Views.SystemUiFlags.Fullscreen;
                    flags |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
                    (Context as Android.App.Activity).Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
                }
            }
        }

        /// <summary>
        /// Shows a non-cancelable alert with one OK button. Pressing it re-applies the immersive
        /// flags the dialog may have disturbed. The dialog is posted to the UI thread, so callers
        /// need not be on it; if the context is not an Activity, nothing is shown.
        /// </summary>
        public void ShowAlert(string title, string message)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Context);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetCancelable(false);
            alert.SetPositiveButton("OK", (senderAlert, args) =>
            {
                var flags = (int)(Context as Android.App.Activity).Window.DecorView.SystemUiVisibility;
                flags |= (int)Android.Views.SystemUiFlags.HideNavigation;
                flags |= (int)Android.Views.SystemUiFlags.Fullscreen;
                flags |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
                (Context as Android.App.Activity).Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
            });
            (Context as Android.App.Activity)?.RunOnUiThread(() =>
            {
                alert.Show();
            });
        }

        /// <summary>
        /// Returns a task that completes with the label of the pressed button; a null label leaves
        /// that button out. Back or outside-touch dismissal completes with negativeButton. The
        /// dialog is cancelable only when a negative button exists, so a dismissal completes with a
        /// real label. Each outcome also re-applies the immersive flags.
        /// </summary>
        public Task<string> MessageBox(string title, string message, string positiveButton, string neutralButton, string negativeButton)
        {
            var tcs = new TaskCompletionSource<string>();

            Action ResetUI = new Action(() =>
            {
                var flags = (int)(Context as Android.App.Activity).Window.DecorView.SystemUiVisibility;
                flags |= (int)Android.Views.SystemUiFlags.HideNavigation;
                flags |= (int)Android.Views.SystemUiFlags.Fullscreen;
                flags |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
                (Context as Android.App.Activity).Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
            });

            Android.App.AlertDialog.Builder msgBox = new Android.App.AlertDialog.Builder(Context);
            msgBox.SetTitle(title);
            msgBox.SetMessage(message);
            msgBox.SetCancelable(negativeButton != null);
            if (positiveButton != null)
                msgBox.SetPositiveButton(positiveButton, (sender, args) => { ResetUI(); tcs.SetResult(positiveButton); });
            if (neutralButton != null)
                msgBox.SetNeutralButton(neutralButton, (sender, args) => { ResetUI(); tcs.SetResult(neutralButton); });
            if (negativeButton != null)
                msgBox.SetNegativeButton(negativeButton, (sender, args) => { ResetUI(); tcs.SetResult(negativeButton); });
            (Context as Android.App.Activity)?.RunOnUiThread(() =>
            {
                // The cancel handler is attached to the dialog that Show returns, inside the
                // UI-thread callback.
                msgBox.Show().CancelEvent += (sender, args) => { ResetUI(); tcs.SetResult(negativeButton); };
            });

            return tcs.Task;
        }

        /// <summary>
        /// Serializes the current state into a cache file named from the local time down to the
        /// minute, then opens a share chooser with a FileProvider content URI and temporary read
        /// permission. Two shares within the same minute reuse the name, and FileMode.Create
        /// overwrites the first file. If no app can receive it, the error is ignored. The file is
        /// scheduled for deletion when the process exits.
        /// </summary>
        public static RPNCalculator.StackBox.StackAction Share = (RPNCalculator.StackBox s) =>
        {
            var fileName = Box.ParentControl.Context.CacheDir.Path + DateTime.Now.ToString("/yyyyMMddHHmm.acronrpn", CultureInfo.InvariantCulture);

            System.IO.Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);

            if (stream != null)
            {
                using (var xtw = System.Xml.XmlWriter.Create(stream))
                {
                    // Serialize is private but reachable here because this static lambda belongs
                    // to the same class. Box.ParentControl supplies the view instance.
                    Box.ParentControl.Serialize(xtw);
                }
                stream.Close();
            }

            Java.IO.File file = new Java.IO.File(fileName);
            if (file.Exists())
            {
                try
                {
                    Android.Net.Uri contentUri = Android.Support.V4.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "com.acrongames.rpncalculator.fileprovider", file);
                    Intent sharingIntent = new Intent(Intent.ActionSend);
                    sharingIntent.SetType("application/acronrpn");
                    sharingIntent.PutExtra(Intent.ExtraStream, contentUri);
                    sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NoHistory);

                    (Box.ParentControl.Context as MainActivity)?.StartActivity(Intent.CreateChooser(sharingIntent, "Send Stack To"));
                }
                catch (ActivityNotFoundException)
                {

                }
                file.DeleteOnExit();
            }
            return;

        };

        /// <summary>
        /// Opens the system document picker for openable files, filtered to the listed MIME types.
        /// The choice comes back to MainActivity with request code 0. If the intent cannot be
        /// started, a beep is the only feedback.
        /// </summary>
        public static RPNCalculator.StackBox.StackAction OpenFile = ((RPNCalculator.StackBox s) =>
        {
            try
            {
                var intent = new Intent(Intent.ActionOpenDocument);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("*/*");
                intent.PutExtra(Intent.ExtraMimeTypes, new String[] { "application/acronrpn", "application/xml", "text/xml", "application/octet-stream" });
                (Box.ParentControl.Context as MainActivity)?.StartActivityForResult(intent, 0);
            }
            catch
            {
                StackBox.Beep();
            }
        });

        /// <summary>
        /// Loads or reloads everything, either at start-up or when the user opens a file. It sets
        /// SuspendInvalidate, which also stops a second overlapping run, and reads the file, stored
        /// layout, UI state and app state. It asks the user about layout changes or merging, runs
        /// Initialize, and installs a new layout with a restart when needed. Drawing resumes only
        /// at the end, or on Cancel.
        /// </summary>
        public async void Constructor(Android.Net.Uri filename)
        {
            if (RPNCalculator.Box.SuspendInvalidate) return;

            // A built layout means the app is already running with data, so the live state is
            // serialized below instead of reading the stored copy.
            bool replacingExisting = Everything != null;
            bool newDocument = false;
            bool mergeExistingData = false;

            RPNCalculator.Box.SuspendInvalidate = true;

            XmlDocument fromFile = null;
            // The file is read through the content resolver, so picker and share URIs work. XML
            // comments are stripped, and the file's roles are decided by whether it has a layout,
            // a stack, or both. On any failure the user is told and loading continues as if no
            // file had been given.
            if (filename != null)
            {
                try
                {
                    using System.IO.Stream stream = (Context as Android.App.Activity)?.ContentResolver.OpenInputStream(filename);
                    fromFile = new XmlDocument();
                    fromFile.Load(stream);

                    foreach (XmlNode comment in fromFile.SelectNodes("//comment()"))
                        comment.ParentNode.RemoveChild(comment); // https://stackoverflow.com/questions/20365600/how-to-parse-xml-with-special-characters/20366260#answer-20366260

                    newDocument = fromFile?.SelectSingleNode("/root/layout") != null;
                    mergeExistingData = fromFile?.SelectSingleNode("/root/stack") != null;
                }
                catch (Exception ex)
                {
                    await MessageBox("Failed to open document", "Failed to open document\n\n" + ex.Message, "OK", null, null);
                    fromFile = null;
                    newDocument = false;
                    mergeExistingData = false;
                }
            }

            XmlDocument layoutFromRegistry = new XmlDocument();
            ISharedPreferences settings = (Context as Android.App.Activity)?.GetPreferences(Android.Content.FileCreationMode.Private);
            // The stored layout defaults to an empty string, which sends loading to the bundled
            // assets below.
            string layout = settings?.GetString("Layout", "");

            if (layout.Length > 0)
            {
                layoutFromRegistry.LoadXml(layout);

                // A stored layout stamped with createdFromResources is dropped when the stamp
                // differs from the app's current version code, so an update reloads the bundled
                // asset. A stored layout without the stamp is kept as is.
                var createdWithVersion = layoutFromRegistry.SelectSingleNode("/root/layout")?.Attributes?.GetNamedItem("createdFromResources")?.Value;

                if (createdWithVersion != null)
                    if (createdWithVersion != Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode.ToString())
                        layout = "";
                // Check if resource layout version is different

            }

            if (layout.Length == 0)
            {
                layoutFromRegistry = new XmlDocument();
                DisplayMetrics metrics = new DisplayMetrics();
                (Context as Activity)?.WindowManager.DefaultDisplay.GetMetrics(metrics);

                // Screen diagonal in inches is sqrt((width/xdpi)² + (height/ydpi)²), and above 6.5
                // the tablet asset is used. Example: 1080×1920 px at 400 dpi gives 2.7 in and 4.8
                // in, about 5.5 in, so the phone layout loads.
                if (Math.Sqrt(Math.Pow(metrics.WidthPixels / (double)metrics.Xdpi, 2) + Math.Pow(metrics.HeightPixels / (double)metrics.Ydpi, 2)) > 6.5)
                {
                    using var InStream = (Context as Activity)?.Assets.Open("tablet.xml");
                    layoutFromRegistry.Load(InStream);
                }
                else
                {
                    using var InStream = (Context as Activity)?.Assets.Open("layout.xml");
                    layoutFromRegistry.Load(InStream);
                }

                // The bundled layout is stamped with the current version code so the next start
                // can tell whether the app has been updated since.
                var newAttribute = layoutFromRegistry.CreateAttribute("createdFromResources");
                newAttribute.Value = Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode.ToString();

                layoutFromRegistry.SelectSingleNode("/root/layout")?.Attributes?.Append(newAttribute);
            }

            // An empty or invalid UIState preference makes LoadXml throw, which leaves an empty
            // document for the layout maker.
            XmlDocument layoutStateFromRegistry = new XmlDocument();
            try
            {
                layoutStateFromRegistry.LoadXml(settings?.GetString("UIState", ""));
            }
            catch
            {
            }

            XmlDocument appStateFromRegistry = new XmlDocument();
            try
            {
                // When a layout is already running, the live state is serialized straight into the
                // document, so the merge prompt and Initialize see what is actually on screen
                // rather than the last saved copy.
                if (replacingExisting)
                {
                    using (var xtw = appStateFromRegistry.CreateNavigator().AppendChild())
                    {
                        Serialize(xtw);
                    }
                }
                else
                {
                    // Any characters before the first '<' are removed so LoadXml starts at markup.
                    // If the text has no '<' or begins with one, it is left unchanged.
                    var stateString = settings?.GetString("AppState", "");
                    var tagBegin = stateString.IndexOf("<");
                    if (tagBegin > 0)
                        stateString = stateString.Remove(0, tagBegin);
                    appStateFromRegistry.LoadXml(stateString);
                }
            }
            catch
            {
            }

            try
            {
                // A file carrying a layout needs confirmation. Answering No drops the whole file,
                // including any stack it holds, and the stored layout and state load instead.
                if (newDocument)
                {
                    MergeDocument = false;
                    if (await MessageBox("Change Layouts?", "Are you sure you want to change your current layout?", "Yes", null, "No") == "No")
                    {
                        fromFile = null;
                        newDocument = false;
                    }
                }
                else

                if (mergeExistingData && appStateFromRegistry?.SelectSingleNode("/root/stack/RPNCalculator.StackItem") != null)
                {
                    string MergeResult = await MessageBox("Merge?", "What would you like to do with the current data on your stack?", "Merge", "Discard", replacingExisting ? "Cancel" : null);
                    if (MergeResult == "Cancel")
                    {
                        Initialized = true;
                        Loaded = true;
                        RPNCalculator.Box.SuspendInvalidate = false;
                        PostInvalidate();
                        return;
                    }

                    MergeDocument = MergeResult == "Merge";
                }

                // Any exception from building the layout or loading is reported, and the process
                // then exits.
                Initialize(fromFile, layoutFromRegistry, layoutStateFromRegistry, appStateFromRegistry);
            }
            catch (Exception ex)
            {
                await MessageBox("Failed to apply layout", ex.Message, "OK", null, null);
                Java.Lang.JavaSystem.Exit(0);
            }
            // Installing a new layout stores the file as the layout preference and the freshly
            // loaded state as AppState, and removes UIState so the old layout's UI state is not
            // applied. The process then exits so the next start builds from the stored copy.
            if (newDocument)
            {
                using (var stringwriter = new System.IO.StringWriter())
                {
                    using (var writer = XmlWriter.Create(stringwriter))
                    {
                        fromFile.WriteTo(writer);
                        writer.Flush();

                        var prefEdit = settings?.Edit();

                        prefEdit.PutString("Layout", stringwriter.GetStringBuilder().ToString());
                        prefEdit?.PutString("AppState", GetAppState());
                        prefEdit?.Remove("UIState");

                        prefEdit.Commit();

                        await MessageBox("Success", "Application must close to finish installation", "OK", null, null);
                        Java.Lang.JavaSystem.Exit(0);
                    }
                }
            }

            if (!replacingExisting)
            {
                macroBox.EnterMacroMode += MacroBox_EnterMacroMode;
                macroBox.ExitMacroMode += MacroBox_ExitMacroMode;
            }

            // Setting Loaded lets OnDraw paint. The posted invalidate triggers a paint, which also
            // dismisses any wait dialog.
            Initialized = true;
            Loaded = true;

            RPNCalculator.Box.SuspendInvalidate = false;
            PostInvalidate();
        }
    }
} // end namespace
