/*
 * Connects the add-in to a fresh Host in each test and checks what it does through that host: the
 * translation it loads for the host's locale, the options page it offers, how its message boxes
 * reach the host, and that shutting down releases the interop. The language bundle and the console
 * are shared static state, so each test sets up and restores what it uses.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using Nordalix.Addin;
using Xunit;

namespace Nordalix.TemplateManager.Addin.Tests
{
    public class AddinTests
    {
        private static string TranslationFile(string language)
        {
            // Translation files are looked up in a "translation" folder beside the add-in's
            // assembly and are named TemplateManager.<locale>.xml.
            return Path.Combine(Path.GetDirectoryName(typeof(Addin).Assembly.Location), "translation", "TemplateManager." + language + ".xml");
        }

        [Fact]
        public void Connect_TakesTheLanguageOfTheHostsLocale()
        {
            // The Swedish file exists only for this test and is deleted in finally, so no other
            // test finds a translation for sv-se.
            File.WriteAllText(TranslationFile("sv-se"),
                "<translation><text key=\"MainControl.AddinName\">Mallhanterare</text><text key=\"TemplateControl.NoHitsIn\">Inga träffar i %1</text></translation>");
            try
            {
                // The locale is given as sv-SE while the file is named sv-se, and the Swedish text
                // is still found.
                var swedish = new Host("sv-SE");
                // OnConnection stores the add-in itself as the instance's Object.
                Assert.Same(swedish.Addin, swedish.Instance.Object);
                Assert.Equal("Mallhanterare", Language.Bundle.GetString("MainControl.AddinName"));
                // The %1 placeholder is replaced by the extra argument, giving "Inga träffar i
                // Offers".
                Assert.Equal("Inga träffar i Offers", Language.Bundle.GetString("TemplateControl.NoHitsIn", "Offers"));
                // A key that the translation lacks comes back as the key itself.
                Assert.Equal("MainControl.AddinDescription", Language.Bundle.GetString("MainControl.AddinDescription"));

                // Each Host clears the shared bundle before connecting, so the bundle is loaded
                // again; with no fi-fi file the English text is used.
                new Host("fi-fi");
                Assert.Equal("Template Manager", Language.Bundle.GetString("MainControl.AddinName"));
            }
            finally
            {
                File.Delete(TranslationFile("sv-se"));
            }
        }

        [Fact]
        public void OpeningTheOptions_ReachesTheAddinsConfigurationHandler()
        {
            var host = new Host();

            // The options page (MainControl) holds WPF, which Mono cannot load: making it fails
            // there, where Windows adds the page.
            Lime.PropertyPages pages = null;
            // Record.Exception returns the exception instead of failing the test, so either
            // outcome can be checked below.
            Exception failure = Record.Exception(() => pages = host.Application.ShowOptions());
            if (failure == null)
            {
                Assert.Equal("Template Manager", Assert.Single(pages).Caption);
            }
            else
            {
                Assert.IsType<TypeLoadException>(failure);
                Assert.Contains("MainControl", failure.Message);
            }
        }

        /// <summary>
        /// LimeMessageBox.Show with Windows Forms types. Its WPF overloads cannot be loaded under
        /// Mono, so it is found among them by reflection rather than by the compiler's binding.
        /// </summary>
        private static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Single throws unless exactly one public static Show takes these four parameter
            // types.
            MethodInfo show = typeof(LimeMessageBox).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(m =>
            {
                try
                {
                    // Reading the parameters of an overload whose types live in an assembly that
                    // cannot be loaded throws FileNotFoundException; that overload then counts as
                    // no match instead of ending the search.
                    return m.Name == "Show" && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(string), typeof(string), typeof(MessageBoxButtons), typeof(MessageBoxIcon) });
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
            });
            // The method is static, so the target is null, and the boxed result is cast back to
            // DialogResult.
            return (DialogResult)show.Invoke(null, new object[] { text, caption, buttons, icon });
        }

        [Fact]
        public void MessageBox_GoesThroughTheHost()
        {
            var host = new Host();
            var output = new StringWriter();
            // The host writes each message box to the console, so the console is captured here and
            // restored in finally so that later tests write to the real one.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // With no answer set, the host answers Yes.
                Assert.Equal(DialogResult.Yes, Show("Delete it?", "Template Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Warning));
                // The answer set here is returned for the next box as No.
                host.Application.NextMessageBoxAnswer = 7;
                Assert.Equal(DialogResult.No, Show("Saved.", "Template Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Information));
                Assert.Equal(DialogResult.Retry, Show("Try again", null, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error));
            }
            finally
            {
                Console.SetOut(console);
            }

            // The caption appears only in the second line, joined to the text by two line breaks.
            Assert.Equal(
                "[MessageBox 0x034] Delete it?" + Environment.NewLine +
                "[MessageBox 0x044] Template Manager\r\n\r\nSaved." + Environment.NewLine +
                "[MessageBox 0x015] Try again" + Environment.NewLine,
                output.ToString());
        }

        [Fact]
        public void Shutdown_ReleasesTheHost()
        {
            var host = new Host();
            Array custom = new object[0];
            // Shutdown follows the host's order: OnBeginShutdown first, then OnDisconnection in
            // host-shutdown mode.
            host.Addin.OnBeginShutdown(ref custom);
            host.Addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

            // After disconnecting, the interop no longer reports itself initialized.
            Assert.False(LimeInterop.Initialized);
        }
    }
}
