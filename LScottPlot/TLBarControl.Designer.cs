namespace LScottPlot
{
    partial class TLBarControl
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            formsPlot1 = new ScottPlot.FormsPlot();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            cb_count = new CheckBox();
            cb_delta = new CheckBox();
            cb_baseline = new CheckBox();
            cb_prox = new CheckBox();
            cb_touch = new CheckBox();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // formsPlot1
            // 
            formsPlot1.Dock = DockStyle.Fill;
            formsPlot1.Location = new Point(5, 4);
            formsPlot1.Margin = new Padding(5, 4, 5, 4);
            formsPlot1.Name = "formsPlot1";
            formsPlot1.Size = new Size(985, 672);
            formsPlot1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 23F));
            tableLayoutPanel1.Controls.Add(formsPlot1, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 1, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Margin = new Padding(3, 4, 3, 4);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(1165, 680);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Controls.Add(cb_count, 0, 1);
            tableLayoutPanel2.Controls.Add(cb_delta, 0, 2);
            tableLayoutPanel2.Controls.Add(cb_baseline, 0, 3);
            tableLayoutPanel2.Controls.Add(cb_prox, 0, 4);
            tableLayoutPanel2.Controls.Add(cb_touch, 0, 5);
            tableLayoutPanel2.Location = new Point(998, 4);
            tableLayoutPanel2.Margin = new Padding(3, 4, 3, 4);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 6;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel2.Size = new Size(163, 238);
            tableLayoutPanel2.TabIndex = 2;
            // 
            // cb_count
            // 
            cb_count.AutoSize = true;
            cb_count.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            cb_count.Location = new Point(3, 28);
            cb_count.Margin = new Padding(3, 4, 3, 4);
            cb_count.Name = "cb_count";
            cb_count.Size = new Size(77, 23);
            cb_count.TabIndex = 0;
            cb_count.Text = "Count";
            cb_count.UseVisualStyleBackColor = true;
            // 
            // cb_delta
            // 
            cb_delta.AutoSize = true;
            cb_delta.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            cb_delta.Location = new Point(3, 70);
            cb_delta.Margin = new Padding(3, 4, 3, 4);
            cb_delta.Name = "cb_delta";
            cb_delta.Size = new Size(71, 23);
            cb_delta.TabIndex = 1;
            cb_delta.Text = "Delta";
            cb_delta.UseVisualStyleBackColor = true;
            // 
            // cb_baseline
            // 
            cb_baseline.AutoSize = true;
            cb_baseline.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            cb_baseline.Location = new Point(3, 112);
            cb_baseline.Margin = new Padding(3, 4, 3, 4);
            cb_baseline.Name = "cb_baseline";
            cb_baseline.Size = new Size(97, 23);
            cb_baseline.TabIndex = 2;
            cb_baseline.Text = "BaseLine";
            cb_baseline.UseVisualStyleBackColor = true;
            // 
            // cb_prox
            // 
            cb_prox.AutoSize = true;
            cb_prox.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            cb_prox.Location = new Point(3, 154);
            cb_prox.Margin = new Padding(3, 4, 3, 4);
            cb_prox.Name = "cb_prox";
            cb_prox.Size = new Size(145, 23);
            cb_prox.TabIndex = 3;
            cb_prox.Text = "Prox Threshold";
            cb_prox.UseVisualStyleBackColor = true;
            // 
            // cb_touch
            // 
            cb_touch.AutoSize = true;
            cb_touch.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            cb_touch.Location = new Point(3, 196);
            cb_touch.Margin = new Padding(3, 4, 3, 4);
            cb_touch.Name = "cb_touch";
            cb_touch.Size = new Size(157, 23);
            cb_touch.TabIndex = 4;
            cb_touch.Text = "Touch Threshold";
            cb_touch.UseVisualStyleBackColor = true;
            // 
            // TLBarControl
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Margin = new Padding(3, 4, 3, 4);
            Name = "TLBarControl";
            Size = new Size(1165, 680);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);

        }

        #endregion

    }
}
