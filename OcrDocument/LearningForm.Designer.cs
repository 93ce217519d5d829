namespace OcrDocument
{
    partial class LearningForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtPath = new System.Windows.Forms.TextBox();
            this.btnPath = new System.Windows.Forms.Button();
            this.btnLearn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.numLearnStep = new System.Windows.Forms.NumericUpDown();
            this.btnGenerateCharacterImages = new System.Windows.Forms.Button();
            this.btnBoom = new System.Windows.Forms.Button();
            this.btnSaveNetwork = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.numFreq = new System.Windows.Forms.NumericUpDown();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnGenerateCharacterLists = new System.Windows.Forms.Button();
            this.btnLearnI = new System.Windows.Forms.Button();
            this.btnLearnInMemory = new System.Windows.Forms.Button();
            this.btnILearnInMemory = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numLearnStep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFreq)).BeginInit();
            this.SuspendLayout();
            // 
            // txtPath
            // 
            this.txtPath.Enabled = false;
            this.txtPath.Location = new System.Drawing.Point(157, 19);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(554, 20);
            this.txtPath.TabIndex = 0;
            this.txtPath.Text = "D:\\OCR - nets";
            // 
            // btnPath
            // 
            this.btnPath.Enabled = false;
            this.btnPath.Location = new System.Drawing.Point(717, 17);
            this.btnPath.Name = "btnPath";
            this.btnPath.Size = new System.Drawing.Size(30, 23);
            this.btnPath.TabIndex = 2;
            this.btnPath.Text = "...";
            this.btnPath.UseVisualStyleBackColor = true;
            this.btnPath.Click += new System.EventHandler(this.btnPath_Click);
            // 
            // btnLearn
            // 
            this.btnLearn.Enabled = false;
            this.btnLearn.Location = new System.Drawing.Point(566, 295);
            this.btnLearn.Name = "btnLearn";
            this.btnLearn.Size = new System.Drawing.Size(181, 23);
            this.btnLearn.TabIndex = 3;
            this.btnLearn.Text = "Learn";
            this.btnLearn.UseVisualStyleBackColor = true;
            this.btnLearn.Click += new System.EventHandler(this.btnLearn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Learning Step:";
            // 
            // numLearnStep
            // 
            this.numLearnStep.DecimalPlaces = 7;
            this.numLearnStep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.numLearnStep.Location = new System.Drawing.Point(91, 69);
            this.numLearnStep.Name = "numLearnStep";
            this.numLearnStep.Size = new System.Drawing.Size(77, 20);
            this.numLearnStep.TabIndex = 10;
            this.numLearnStep.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numLearnStep.ValueChanged += new System.EventHandler(this.numLearnStep_ValueChanged);
            // 
            // btnGenerateCharacterImages
            // 
            this.btnGenerateCharacterImages.Enabled = false;
            this.btnGenerateCharacterImages.Location = new System.Drawing.Point(566, 93);
            this.btnGenerateCharacterImages.Name = "btnGenerateCharacterImages";
            this.btnGenerateCharacterImages.Size = new System.Drawing.Size(181, 23);
            this.btnGenerateCharacterImages.TabIndex = 12;
            this.btnGenerateCharacterImages.Text = "Generate Character Images";
            this.btnGenerateCharacterImages.UseVisualStyleBackColor = true;
            this.btnGenerateCharacterImages.Click += new System.EventHandler(this.btnGenerateCharacterImages_Click);
            // 
            // btnBoom
            // 
            this.btnBoom.Location = new System.Drawing.Point(566, 151);
            this.btnBoom.Name = "btnBoom";
            this.btnBoom.Size = new System.Drawing.Size(181, 23);
            this.btnBoom.TabIndex = 13;
            this.btnBoom.Text = "BOOM";
            this.btnBoom.UseVisualStyleBackColor = true;
            this.btnBoom.Click += new System.EventHandler(this.btnBoom_Click);
            // 
            // btnSaveNetwork
            // 
            this.btnSaveNetwork.Enabled = false;
            this.btnSaveNetwork.Location = new System.Drawing.Point(566, 180);
            this.btnSaveNetwork.Name = "btnSaveNetwork";
            this.btnSaveNetwork.Size = new System.Drawing.Size(181, 23);
            this.btnSaveNetwork.TabIndex = 14;
            this.btnSaveNetwork.Text = "Save Network";
            this.btnSaveNetwork.UseVisualStyleBackColor = true;
            this.btnSaveNetwork.Click += new System.EventHandler(this.btnSaveNetwork_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 95);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(548, 325);
            this.textBox1.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(268, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Saving Frequency:";
            // 
            // numFreq
            // 
            this.numFreq.Location = new System.Drawing.Point(370, 69);
            this.numFreq.Name = "numFreq";
            this.numFreq.Size = new System.Drawing.Size(77, 20);
            this.numFreq.TabIndex = 16;
            this.numFreq.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(566, 368);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(181, 23);
            this.btnStop.TabIndex = 18;
            this.btnStop.Text = "Stop Learning";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnGenerateCharacterLists
            // 
            this.btnGenerateCharacterLists.Enabled = false;
            this.btnGenerateCharacterLists.Location = new System.Drawing.Point(566, 122);
            this.btnGenerateCharacterLists.Name = "btnGenerateCharacterLists";
            this.btnGenerateCharacterLists.Size = new System.Drawing.Size(181, 23);
            this.btnGenerateCharacterLists.TabIndex = 19;
            this.btnGenerateCharacterLists.Text = "Generate Character Lists";
            this.btnGenerateCharacterLists.UseVisualStyleBackColor = true;
            this.btnGenerateCharacterLists.Click += new System.EventHandler(this.btnGenerateCharacterLists_Click);
            // 
            // btnLearnI
            // 
            this.btnLearnI.Enabled = false;
            this.btnLearnI.Location = new System.Drawing.Point(566, 324);
            this.btnLearnI.Name = "btnLearnI";
            this.btnLearnI.Size = new System.Drawing.Size(181, 23);
            this.btnLearnI.TabIndex = 20;
            this.btnLearnI.Text = "Learn I Characters";
            this.btnLearnI.UseVisualStyleBackColor = true;
            this.btnLearnI.Click += new System.EventHandler(this.btnLearnI_Click);
            // 
            // btnLearnInMemory
            // 
            this.btnLearnInMemory.Location = new System.Drawing.Point(566, 223);
            this.btnLearnInMemory.Name = "btnLearnInMemory";
            this.btnLearnInMemory.Size = new System.Drawing.Size(181, 23);
            this.btnLearnInMemory.TabIndex = 21;
            this.btnLearnInMemory.Text = "FLY LEARN";
            this.btnLearnInMemory.UseVisualStyleBackColor = true;
            this.btnLearnInMemory.Click += new System.EventHandler(this.btnLearnInMemory_Click);
            // 
            // btnILearnInMemory
            // 
            this.btnILearnInMemory.Location = new System.Drawing.Point(566, 252);
            this.btnILearnInMemory.Name = "btnILearnInMemory";
            this.btnILearnInMemory.Size = new System.Drawing.Size(181, 23);
            this.btnILearnInMemory.TabIndex = 22;
            this.btnILearnInMemory.Text = "FLY I LEARN";
            this.btnILearnInMemory.UseVisualStyleBackColor = true;
            this.btnILearnInMemory.Click += new System.EventHandler(this.btnILearnInMemory_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 426);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(735, 23);
            this.progressBar1.TabIndex = 23;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(139, 13);
            this.label3.TabIndex = 24;
            this.label3.Text = "Intermediate results save to:";
            // 
            // LearningForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 457);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnILearnInMemory);
            this.Controls.Add(this.btnLearnInMemory);
            this.Controls.Add(this.btnLearnI);
            this.Controls.Add(this.btnGenerateCharacterLists);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numFreq);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnSaveNetwork);
            this.Controls.Add(this.btnBoom);
            this.Controls.Add(this.btnGenerateCharacterImages);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numLearnStep);
            this.Controls.Add(this.btnLearn);
            this.Controls.Add(this.btnPath);
            this.Controls.Add(this.txtPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "LearningForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Learning";
            ((System.ComponentModel.ISupportInitialize)(this.numLearnStep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFreq)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button btnPath;
        private System.Windows.Forms.Button btnLearn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numLearnStep;
        private System.Windows.Forms.Button btnGenerateCharacterImages;
        private System.Windows.Forms.Button btnBoom;
        private System.Windows.Forms.Button btnSaveNetwork;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numFreq;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnGenerateCharacterLists;
        private System.Windows.Forms.Button btnLearnI;
        private System.Windows.Forms.Button btnLearnInMemory;
        private System.Windows.Forms.Button btnILearnInMemory;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label3;
    }
}
