/*
 * Gives the test classes reflection access to Setup's non-public fields and methods, and checks
 * that the window builds and that Start refuses to run without a destination folder.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class SetupTests {
    static readonly Type Window = typeof(Setup);
    /// <summary>
    /// The method is found by name alone, so each name used must be unique among Setup's non-public
    /// methods. Unwrapping TargetInvocationException lets Assert.Throws see the exception Setup
    /// actually threw.
    /// </summary>
    internal static object Call(object target, string name, params object[] args) {
        try { return Window.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }
    static T Field<T>(Form form, string name) { return (T)Window.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

    [Fact]
    public void WindowOpensAndInstallAsksForBothFolders() {
        // Passing true allows a non-public constructor.
        using (var form = (Form)Activator.CreateInstance(Window, true)) {
            Assert.NotNull(Field<System.Drawing.Image>(form, "badge"));
            var install = Field<Button>(form, "install");
            Assert.Equal("Install", install.Text);
            Field<TextBox>(form, "destination").Text = "";
            // Start is called as a click handler would be, with the button as sender.
            Call(form, "Start", install, EventArgs.Empty);
            Assert.Equal("Choose the dump and installation folders.", Field<Label>(form, "status").Text);
        }
    }
}
