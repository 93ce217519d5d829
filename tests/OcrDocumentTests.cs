/*
 * Tests the main window by opening the Learning window from it, then checking how that window acts
 * on the main form's two networks. Each test runs inside WithLearningForm. Controls are found by
 * name and private fields are read by reflection, so renaming either breaks these tests. The save
 * tests delete the expected net file before and after.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NeuralNetwork;
using NeuralNetwork.CWrapped;
using OcrDocument;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the windows as a user does, through the controls' names.
    /// </summary>
    public class OcrDocumentTests
    {
        static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too; Single throws when the name matches no control or
            // several.
            return (T)form.Controls.Find(name, true).Single();
        }

        static object Field(object owner, string name)
        {
            // Reads a private instance field; with a wrong name GetField returns null and GetValue
            // then throws.
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Opens the main window and, from it, the Learning window; closing the main window closes
        /// both and disposes the networks.
        /// </summary>
        static void WithLearningForm(Action<MainForm, LearningForm> test)
        {
            var main = new MainForm();
            main.Show();
            try
            {
                Control<Button>(main, "btnLearning").PerformClick();
                // The click must leave exactly one Learning window owned by the main form, else
                // Single throws.
                test(main, main.OwnedForms.OfType<LearningForm>().Single());
            }
            finally
            {
                // Runs even when an assertion fails, so a failed test still closes the windows.
                main.Close();
            }
        }

        [Fact]
        public void MainFormOpensLearningWithBothNetworks()
        {
            WithLearningForm((main, learning) =>
            {
                Assert.True(learning.Visible);
                // Assert.Same checks reference identity, so both windows must hold one network
                // object, not copies.
                Assert.Same(Field(main, "network"), Field(learning, "network"));
                Assert.Same(Field(main, "inetwork"), Field(learning, "inetwork"));
                Assert.Equal(336, ((CNeuronNetwork)Field(main, "network")).InputLayerSize);
            });
        }

        [Theory]
        [InlineData("btnLearnInMemory", "Saving network0.net with error ", @"D:\OCR - nets\network0.net")]
        [InlineData("btnILearnInMemory", "Saving inetwork0.net with error ", @"D:\OCR - nets\inetwork0.net")]
        public void FlyLearnGeneratesLearnsOneCycleAndSaves(string button, string logged, string saved)
        {
            // Deleting first means File.Exists below shows that this run wrote the file.
            File.Delete(saved);
            WithLearningForm((main, learning) =>
            {
                Control<Button>(learning, "btnStop").PerformClick();
                Control<NumericUpDown>(learning, "numFreq").Value = 1;
                Control<Button>(learning, button).PerformClick();

                var log = Control<TextBox>(learning, "textBox1").Text;
                // Exactly one log line must start with the prefix; the error value after it is not
                // checked.
                Assert.Single(log.Split('\n'), line => line.StartsWith(logged));
                Assert.True(File.Exists(saved));
            });
            File.Delete(saved);
        }

        [Fact]
        public void BoomAndLearningStepChangeNetworks()
        {
            WithLearningForm((main, learning) =>
            {
                var network = (CNeuronNetwork)Field(main, "network");
                var inetwork = (CNeuronNetwork)Field(main, "inetwork");
                var before = File.ReadAllBytes(NeuralNetworkTests.SaveToTemp(network));

                Control<Button>(learning, "btnBoom").PerformClick();
                // The saved bytes are compared, not the paths, so Boom must change what the
                // network saves.
                Assert.NotEqual(before, File.ReadAllBytes(NeuralNetworkTests.SaveToTemp(network)));

                Control<NumericUpDown>(learning, "numLearnStep").Value = 0.05m;
                // The decimal 0.05 set on the control must reach both networks as the float 0.05.
                Assert.Equal(0.05f, network.LearningStep);
                Assert.Equal(0.05f, inetwork.LearningStep);
            });
        }
    }
}
