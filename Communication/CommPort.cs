/*
 * A single shared instance forwards open, close, read and write to the current ICommPort, which
 * the constructor sets to a Uart, and raises PortOpened, PortClosed and CommTypeChanged around
 * those calls. Bytes the Uart receives are passed on through ComRcvDataHandler. The menu, tool and
 * status items built here follow the port only through these events, so opening and closing must
 * go through this class for the items to stay in step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Communication
{
    public class CommPort : ICommPort
    {
        public event recvDataHandler ComRcvDataHandler;

        public event Action PortClosed;

        public event Action PortOpened;

        public event TCommTypeChanged CommTypeChanged;

        /// <summary>
        /// Built once when the class is first used; the constructor is private, so this is the only
        /// instance.
        /// </summary>
        public static CommPort Singleton { get; } = new();

        public Uart uart;

        private readonly PortForm form;

        public MenuItem MenuItem { get; }

        public ToolItem ToolItem { get; }

        public StatusLabel StatusLabel { get; }

        private ICommPort Port { get; set; }

        public State State
        {
            get => Port.State;
        }

        public string Disp
        {
            get => Port.Disp;
        }

        public PortForm Form
        {
            get => form;
        }

        public CommType CmType
        {
            get => Port == uart ? CommType.UART : CommType.USB;
            set
            {
                switch (value)
                {
                    case CommType.UART:
                        Port = uart;
                        break;
                    default:
                        Port = uart;
                        break;
                }
                CommTypeChanged?.Invoke(value);
            }
        }

        string ICommPort.Disp { get => Port.Disp;  }

        private CommPort()
        {
            uart = new Uart();
            uart.PortClosed += () =>
            {
                // The Uart raises PortClosed from its timer thread, so the event is sent to the
                // thread that owns the menu's tool strip before the UI handlers run; it is ignored
                // when the Uart is not the current port.
                if (Port == uart) MenuItem.Owner.Invoke(new Action(() => PortClosed?.Invoke()));
            };
            MenuItem = new MenuItem(this);
            ToolItem = new ToolItem(this);
            StatusLabel = new StatusLabel(this);
            uart.DataReceived += UartDataReceived;
            form = new PortForm(this);
            Port = uart;
        }

        private void Usb_DataRecved(byte[] bytes) => ComRcvDataHandler?.Invoke(bytes);

        private void UartDataReceived(byte[] bytes) => ComRcvDataHandler?.Invoke(bytes);

        public void Open()
        {
            // If the port throws, the exception reaches the caller and PortOpened is not raised.
            Port.Open();
            PortOpened?.Invoke();
        }

        public void Close()
        {
            Port.Close();
            PortClosed?.Invoke();
        }

        public void Write(List<byte> bytes) => Port.Write(bytes.ToArray());

        public void Write(byte[] bytes) => Port.Write(bytes);

        public byte[] Read() => Port.Read();
    }
}
