namespace Communication
{
    /// <summary>
    /// A link to the board: the UART today, another transport behind the same calls later.
    /// </summary>
    public interface ICommPort
    {
        State State { get; }

        string Disp { get; }

        void Open();

        void Close();

        void Write(byte[] bytes);

        byte[] Read();
    }

    public delegate void recvDataHandler(byte[] bytes);

    public delegate void TCommTypeChanged(CommType type);

    public enum State
    {
        OPENED,
        CLOSED
    }

    public enum CommType
    {
        UART,
        USB
    }
}
