/*
 * Shows a grid that maps each sensor element to its RX row and, in mutual mode, its TX column, and
 * lets the user reassign elements by picking them in combo cells. In mutual mode there is a
 * read-only RX label column plus one combo column per TX; otherwise there is a single combo column
 * with one row per element. txGrid_CellBeginEdit records the element the cell held, and
 * txGrid_CellEndEdit either swaps it with the picked element or moves the picked element into the
 * empty cell, updating both the element objects and the grid. A click opens the drop-down
 * directly, and the first selection change ends the edit.
 */
using System;
using System.Windows.Forms;

namespace Utils
{
    public partial class TXForm : Form
    {
        private readonly TSensorDes sensorDes;
        /// <summary>
        /// Element the edited cell held when its edit began; set by txGrid_CellBeginEdit and read
        /// by txGrid_CellEndEdit, which relies on that order of events.
        /// </summary>
        private TElement? pre_e = null;
        /// <summary>
        /// Element picked in the cell whose edit just ended.
        /// </summary>
        private TElement? cur_e = null;

        public TXForm(TSensorDes sensorDes)
        {
            this.InitializeComponent();
            // Mono's grid ends its edit when the form's BindingContext is first made, which the
            // first combo edit would do; it is made here, before any edit begins.
            _ = this.BindingContext;
            this.sensorDes = sensorDes;
            this.InitGrid();
            this.txGrid.Click += this.TxGrid_Click;
        }

        // 表格控件的 Click 事件处理程序，用于在点击单元格时，启动单元格编辑过程，当鼠标悬停在单元格上直接滚动鼠标滚轮的时候，不会切换选项
        private void TxGrid_Click(object? sender, EventArgs e)
        {
            // 如果当前单元格不为空，且为 DataGridViewComboBoxCell 类型，并且不是处于编辑模式
            if (this.txGrid.CurrentCell is DataGridViewComboBoxCell && !this.txGrid.CurrentCell.IsInEditMode)
            {
                // 开始编辑当前单元格
                this.txGrid.BeginEdit(false);

                // 获取当前单元格的编辑控件
                DataGridViewComboBoxEditingControl? comboBox = this.txGrid.EditingControl as DataGridViewComboBoxEditingControl;
                // EditingControl is null if BeginEdit started no edit; then nothing is opened or
                // subscribed.
                if (comboBox != null)
                {
                    // 自动打开下拉框
                    comboBox.DroppedDown = true;
                    // 订阅 SelectedValueChanged 事件
                    comboBox.SelectedValueChanged += this.Editor_SelectedValueChanged;
                }
            }
        }

        // 下拉框选值改变后的回调方法
        private void Editor_SelectedValueChanged(object? sender, EventArgs e)
        {
            // Each subscription is removed the first time it fires, so one selection change ends
            // one edit.
            if (sender is DataGridViewComboBoxEditingControl comboBox)
            {
                // 取消事件注册
                comboBox.SelectedValueChanged -= this.Editor_SelectedValueChanged;
            }

            // 立即结束编辑
            this.BeginInvoke(new Action(() =>
            {
                // Posted through BeginInvoke so EndEdit runs after the combo box has finished
                // raising SelectedValueChanged, committing the new element and triggering
                // txGrid_CellEndEdit.
                this.txGrid.EndEdit();
            }));
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        private void InitGrid()
        {
            // Removes the designer's placeholder Column1 before the real columns are built.
            this.txGrid.Columns.Clear();
            this.txGrid.RowHeadersVisible = false;
            if (this.sensorDes.CapMode == CapMode.MUTUAL)
            {
                // 创建DataGridView的列
                DataGridViewTextBoxColumn rxColumn = new DataGridViewTextBoxColumn
                {
                    ReadOnly = true,
                    Name = "RX"
                };
                this.txGrid.Columns.Add(rxColumn);

                // ElecTrode is assumed non-null in mutual mode; ColCount gives one combo column
                // per TX index.
                for (int i = 0; i < this.sensorDes.ElecTrode!.ColCount; i++)
                {
                    DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn
                    {
                        CellTemplate = new TXCell(),
                        HeaderText = string.Format("TX{0:d2}", i)
                    };

                    // Every column lists all elements, so any element can be picked into any cell.
                    foreach (TElement item in this.sensorDes.Elements)
                    {
                        column.Items.Add(item);
                    }

                    this.txGrid.Columns.Add(column);
                }

                // 创建DataGridView行
                for (int i = 0; i < this.sensorDes.ElecTrode.RowCount; i++)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    DataGridViewCellCollection cells = row.Cells;
                    DataGridViewTextBoxCell rxCell = new DataGridViewTextBoxCell
                    {
                        Value = string.Format("RX{0:d2}", i)
                    };
                    cells.Add(rxCell);
                    this.txGrid.Rows.Add(row);
                }

                // Each element's RX.Id must be below RowCount and its TX.Id below ColCount,
                // because they index rows and combo columns directly; for example, RX 2 and TX 3
                // land in row 2, column 4.
                foreach (TElement item in this.sensorDes.Elements)
                {
                    // 第0列为rx，第1列才是tx
                    this.txGrid.Rows[item.RX.Id].Cells[item.TX.Id + 1].Value = item;
                }
            }
            else
            {
                // Without TX columns the grid needs no headers; the RX text cells label the rows.
                this.txGrid.ColumnHeadersVisible = false;
                DataGridViewTextBoxColumn rxColumn = new DataGridViewTextBoxColumn
                {
                    ReadOnly = true
                };
                this.txGrid.Columns.Add(rxColumn);

                DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn
                {
                    CellTemplate = new TXCell()
                };

                foreach (TElement item in this.sensorDes.Elements)
                {
                    column.Items.Add(item);
                }

                this.txGrid.Columns.Add(column);

                // There is one row per element, so every RX.Id must be below Elements.Count.
                for (int i = 0; i < this.sensorDes.Elements.Count; i++)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    DataGridViewCellCollection cells = row.Cells;
                    DataGridViewTextBoxCell rxCell = new DataGridViewTextBoxCell
                    {
                        Value = string.Format("RX{0:d2}", i)
                    };
                    cells.Add(rxCell);
                    this.txGrid.Rows.Add(row);
                }

                foreach (TElement item in this.sensorDes.Elements)
                {
                    // 第0列为rx，第1列才是tx
                    this.txGrid.Rows[item.RX.Id].Cells[1].Value = item;
                }
            }
        }

        private void TXForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // Commits an edit still open when the form closes, so txGrid_CellEndEdit still applies
            // its reassignment.
            this.txGrid.EndEdit();
        }

        private void txGrid_CellEndEdit(object? sender, DataGridViewCellEventArgs e)
        {
            // A cell left without an element makes cur_e null, and nothing changes.
            this.cur_e = this.txGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as TElement;
            if (this.cur_e != null)
            {
                if (this.sensorDes.CapMode == CapMode.MUTUAL)
                {
                    TRX cur_rx = this.cur_e.RX;
                    TTX cur_tx = this.cur_e.TX;
                    // Swap example: if row 0, column 2 held A (RX0, TX1) and B (RX2, TX3) is
                    // picked there, B takes RX0/TX1, A takes RX2/TX3, and A is written into row 2,
                    // column 4, which is B's old cell. Picking the same element again swaps it
                    // with itself and leaves it in place.
                    if (this.pre_e != null)
                    {
                        this.cur_e.RX = this.pre_e.RX;
                        this.cur_e.TX = this.pre_e.TX;
                        this.pre_e.RX = cur_rx;
                        this.pre_e.TX = cur_tx;
                        this.txGrid.Rows[cur_rx.Id].Cells[cur_tx.Id + 1].Value = this.pre_e;
                    }
                    else
                    {
                        // The cell was empty, so the picked element moves here, taking its RX from
                        // the row and its TX from the column minus the RX label column, and its
                        // old cell is emptied.
                        this.cur_e.RX = this.sensorDes.RXMgr.Get(e.RowIndex);
                        this.cur_e.TX = this.sensorDes.TXMgr.Get(e.ColumnIndex - 1);
                        this.txGrid.Rows[cur_rx.Id].Cells[cur_tx.Id + 1].Value = null;
                    }
                }
                else
                {
                    TRX cur_rx = this.cur_e.RX;
                    // Same swap as in mutual mode, but on RX only, with elements always in column
                    // 1.
                    if (this.pre_e != null)
                    {
                        this.cur_e.RX = this.pre_e.RX;
                        this.pre_e.RX = cur_rx;
                        this.txGrid.Rows[cur_rx.Id].Cells[1].Value = this.pre_e;
                    }
                    else
                    {
                        this.cur_e.RX = this.sensorDes.RXMgr.Get(e.RowIndex);
                        this.txGrid.Rows[cur_rx.Id].Cells[1].Value = null;
                    }
                }

                // Repaints so the other changed cell shows its new element.
                this.txGrid.Refresh();
            }
        }

        private void txGrid_CellBeginEdit(object? sender, DataGridViewCellCancelEventArgs e)
        {
            // Records the cell's element before the edit; it is null for an empty cell, which
            // txGrid_CellEndEdit treats as a move instead of a swap.
            this.pre_e = this.txGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as TElement;
        }
    }
}
