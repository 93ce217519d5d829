using System;
using System.Windows.Forms;
using NeuralNetwork.CWrapped;
using OcrBase;

namespace OcrDocument
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Trained in place by the Learning windows and disposed when this form closes.
        /// </summary>
        private readonly CNeuronNetwork network;
        private readonly CNeuronNetwork inetwork;

        public MainForm()
        {
            InitializeComponent();
            Character.Initialize(LetterGenerator.GetCharactersAll(), LetterGenerator.GetICharacters());
            network = new CNeuronNetwork(Program.NetworkPath);
            inetwork = new CNeuronNetwork(Program.INetworkPath);
        }

        private void btnLearning_Click(object sender, EventArgs e)
        {
            // Show is modeless, so several learning windows may share these two networks.
            new LearningForm(network, inetwork).Show(this);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            network.Dispose();
            inetwork.Dispose();
        }
    }
}
