namespace Utils
{
    /// <summary>
    /// The sensor window: each sensor part derives its TForm from it.
    /// </summary>
    public abstract class TSensorForm : Form, IForm
    {
        protected readonly TSensorDes sensor;

        protected TSensorForm(TSensorDes sensor)
        {
            this.sensor = sensor;
        }

        public abstract void ReFreshStatus();

        public abstract void UpdateUI();

        public abstract void ReFreshParams(byte[] bytes);

        public abstract void ResetCtrls(int num);

        public abstract void ResetElecComboBox(CapMode mode, int RowCnt);
    }
}
