using System.Reflection;
using RPNCalculatorAndroid;
using RPNCalculatorHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPNCalculator.Tests
{
    /// <summary>Starts MainActivity in the Android stand-in through the example host and drives it as a user would.</summary>
    static class App
    {
        /// <summary>A fresh start with empty preferences, opening FILE when given.</summary>
        public static void Start(string file = null)
        {
            // Each start gets a new temporary data directory, so no saved stack or preference
            // carries over from an earlier test. The host state is static, which is why the
            // assembly turns off parallel tests.
            Android.App.Host.DataPath = Directory.CreateTempSubdirectory("rpn").FullName;
            Program.Start(file);
        }

        /// <summary>Runs host commands: tap, hold, drag, key, dialog, open, pick, pause, resume, restart, draw.</summary>
        public static void Run(params string[] commands)
        {
            // Execute returns false for a command it could not carry out, and the command text
            // becomes the failure message.
            foreach (var command in commands) Assert.True(Program.Execute(command), command);
        }

        /// <summary>Runs stack actions on the live stack, as its keys do.</summary>
        public static void Keys(params StackBox.StackAction[] actions)
        {
            foreach (var action in actions) action(Stack);
        }

        public static StackBox Stack => Field<StackBox>("outputBox");
        public static MacroBox Macro => Field<MacroBox>("macroBox");
        public static Box Screen => Field<Box>("Everything");
        public static EverythingView View => Program.Everything;

        /// <summary>X's result as the stack shows it.</summary>
        public static string X => Stack.Peek.Results.Value.ToString();

        /// <summary>
        /// Reads private fields of the live EverythingView by reflection, so renaming one of them
        /// breaks these tests only at run time.
        /// </summary>
        static T Field<T>(string name) => (T)typeof(EverythingView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.Everything);
    }
}
