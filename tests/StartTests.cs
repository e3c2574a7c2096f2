/*
 * Checks start-up and settings against the real current-user registry, plus the language lookup
 * and the font fix. Each registry test runs under a fresh random program name, so it reads and
 * writes its own key, and that key is deleted afterwards. Because that name is one static field
 * shared by every instance, the assembly attribute turns off parallel test runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using TelraDor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraDor.Tests
{
    /// <summary>
    /// Gives each test its own program name, so its own registry key, and deletes that key at the end.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected readonly string keyPath;

        protected RegistryTest()
        {
            // The "N" format gives 32 hex digits without hyphens. keyPath is the same HKCU path
            // the tests open to check what getRegKey wrote.
            class_RegistryCom.Programmname = "TelraDorTest_" + Guid.NewGuid().ToString("N");
            keyPath = @"Software\" + class_RegistryCom.Programmname;
        }

        public void Dispose()
        {
            // Passing false means a key that was never created raises no exception.
            Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
        }
    }

    public class StartTests : RegistryTest
    {
        static void assertFixedFont(Control control)
        {
            Assert.Equal(9f, control.Font.Size);
            foreach (Control c in control.Controls) assertFixedFont(c);
        }

        [Fact]
        public void FirstStartWritesDefaultsInEnglishAndTheChosenLanguageStays()
        {
            using (Form_Main form = new Form_Main())
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    Assert.Equal("1.0.0.3", key.GetValue("RegVersion"));
                    // The first start stores "undefined" rather than a language, and the form
                    // shows English for it.
                    Assert.Equal("undefined", key.GetValue("val_Language"));
                }
                Assert.Equal("English", form.cB_Language.Text);
                Assert.Equal("Help", form.btn_Help.Text);
                assertFixedFont(form);

                // Choosing Deutsch fires the handler. It relabels the open form and stores
                // "german" for the second form below.
                form.cB_Language.SelectedIndex = 0;
                Assert.Equal("Hilfe", form.btn_Help.Text);
            }
            using (Form_Main form = new Form_Main())
            {
                Assert.Equal("Deutsch", form.cB_Language.Text);
                Assert.Equal("TelraDor CAN-Analyser", form.Text);
                Assert.Equal("Sprache", form.lbl_Language.Text);
                assertFixedFont(form);
            }
        }
    }

    public class RegistryComTests : RegistryTest
    {
        [Fact]
        public void AnOtherRegVersionIsRestampedAndTheStoredValuesStay()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("RegVersion", "1.0.0.2");
                key.SetValue("val_Language", "german");
            }
            class_RegistryCom regCom = new class_RegistryCom();
            regCom.getRegKey();
            Assert.Equal("german", regCom.Val_Language);
            // A value the old key never held reads back as an empty string.
            Assert.Equal("", regCom.Val_SendNotation);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                Assert.Equal("1.0.0.3", key.GetValue("RegVersion"));
        }

        [Fact]
        public void AValueSetThroughASetterIsReadByANewInstance()
        {
            new class_RegistryCom().getRegKey();
            // This instance never calls getRegKey, yet its setter alone writes the value the third
            // instance reads.
            new class_RegistryCom().Val_cB_CANSpeed_A = "250";
            class_RegistryCom regCom = new class_RegistryCom();
            regCom.getRegKey();
            Assert.Equal("250", regCom.Val_cB_CANSpeed_A);
        }
    }

    public class LanguageAndFontTests
    {
        [Fact]
        public void EnglishLooksUpTheResourceAndKeepsTheGermanTextForAMissingKey()
        {
            class_LanguageFunctions langFunc = new class_LanguageFunctions();
            langFunc.Sel_language = "english";
            try
            {
                Assert.Equal("Help", langFunc.getLanguageElement("btn_Help", "Hilfe"));
                Assert.Equal("Nur deutsch", langFunc.getLanguageElement("lbl_Missing", "Nur deutsch"));
                // With true, English returns the key name itself, while German still returns its
                // text.
                Assert.Equal("btn_Help", langFunc.getLanguageElement("btn_Help", "Hilfe", true));
                langFunc.Sel_language = "german";
                Assert.Equal("Hilfe", langFunc.getLanguageElement("btn_Help", "Hilfe", true));
            }
            finally { langFunc.Sel_language = "german"; }
        }

        [Fact]
        public void SetFixedFontReachesNestedControlsAndLeavesAMenuStripAlone()
        {
            using (Form form = new Form())
            {
                Panel panel = new Panel();
                TextBox textBox = new TextBox();
                MenuStrip menu = new MenuStrip();
                // The menu is set to 7 pt first, so the assertion can tell it was skipped rather
                // than left at a default size.
                menu.Font = new Font(menu.Font.FontFamily, 7f);
                panel.Controls.Add(textBox);
                form.Controls.AddRange(new Control[] { panel, menu });

                new class_DPIFix().SetFixedFont(form, 12f, FontStyle.Bold);

                Assert.Equal(12f, textBox.Font.Size);
                Assert.True(textBox.Font.Bold);
                Assert.Equal(7f, menu.Font.Size);
            }
        }
    }
}
