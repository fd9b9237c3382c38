namespace Utils
{
    partial class TXForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txGrid = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.txGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // TXGrid
            // 
            this.txGrid.AllowUserToAddRows = false;
            this.txGrid.AllowUserToDeleteRows = false;
            this.txGrid.AllowUserToResizeColumns = false;
            this.txGrid.AllowUserToResizeRows = false;
            this.txGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.txGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1});
            this.txGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txGrid.Location = new System.Drawing.Point(0, 0);
            this.txGrid.Name = "cfgGrid";
            this.txGrid.RowTemplate.Height = 25;
            this.txGrid.Size = new System.Drawing.Size(534, 220);
            this.txGrid.TabIndex = 0;
            this.txGrid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.txGrid_CellBeginEdit);
            this.txGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.txGrid_CellEndEdit);
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Column1";
            this.Column1.Name = "Column1";
            // 
            // TXForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(534, 220);
            this.Controls.Add(this.txGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TXForm";
            this.Text = "TXForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TXForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.txGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView txGrid;
        private System.Windows.Forms.DataGridViewComboBoxColumn Column1;
    }
}
