/*
 * Declares a combo box grid column with only an empty constructor.
 */
namespace DllMcu;


class LDataGridViewComboBoxColumn : DataGridViewColumn
{
  public LDataGridViewComboBoxColumn()
  {

  }
}
