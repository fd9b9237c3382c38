/*
 * Wraps a SerialPort whose settings start at fixed defaults, can be replaced from uartCfg.xml and
 * can be written back to it. After Open, a 40 ms timer polls BytesToRead, hands each batch to
 * DataReceived, and stops and raises PortClosed once it finds the port closed. Write and Read use
 * the port directly and log failures with Trace.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Xml;
using System.Diagnostics;

namespace Communication
{
    public class Uart : ICommPort
	{
		/// <summary>
		/// Interval in milliseconds; the timer object also serves as the lock in Timer_Elapsed.
		/// </summary>
		private readonly Timer timer = new(40);
		private readonly SerialPort _serialPort = new() { ReadTimeout = 100, WriteTimeout = 500 };

		public event Action PortClosed;

		public string PortName
		{
			get => _serialPort.PortName;
			// An empty name is ignored and the previous name is kept.
			set { if (value != "")_serialPort.PortName = value; }
		}

		public int BaudRate
		{
			get => _serialPort.BaudRate;
			set => _serialPort.BaudRate = value;
		}

		public Parity Parity
		{
			get => _serialPort.Parity;
			set => _serialPort.Parity = value;
		}

		public StopBits StopBits
		{
			get => _serialPort.StopBits;
			set => _serialPort.StopBits = value;
		}

		public int DataBits
		{
			get => _serialPort.DataBits;
			set => _serialPort.DataBits = value;
		}

		public Handshake Handshake
		{
			get => _serialPort.Handshake;
			set => _serialPort.Handshake = value;
		}

		public bool RtsEnable
		{
			get => _serialPort.RtsEnable;
			set => _serialPort.RtsEnable = value;
		}

		public string Disp
		{
			// With the constructor defaults this gives "(COM6,230400,None,One,8,None)".
			get => $"({PortName},{BaudRate},{Parity},{StopBits},{DataBits},{Handshake})";
		}

		public State State
		{
			get => _serialPort.IsOpen ? State.OPENED : State.CLOSED;
		}

		public recvDataHandler DataReceived;

		internal Uart()
		{
			timer.Elapsed += Timer_Elapsed;
			PortName = "COM6";
			BaudRate = 230400;
			Parity = Parity.None;
			StopBits = StopBits.One;
			DataBits = 8;
			Handshake = Handshake.None;
			RtsEnable = true;
			// Runs after the defaults, so values in the file override them. A missing file keeps
			// the defaults; any other load or parse error leaves the constructor, and because
			// CommPort builds its Uart while creating Singleton, it surfaces on first use of
			// CommPort.
			LoadConfig();
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// A tick that finds the previous one still running is skipped, so the port is read
			// by one tick at a time and the data is handed on in order.
			if (!System.Threading.Monitor.TryEnter(timer)) return;
			try
			{
				if (_serialPort.IsOpen)
				{
					int bytes = _serialPort.BytesToRead;

					if (bytes > 0)
					{
						byte[] buffer = new byte[bytes];
						// Read can return fewer bytes than BytesToRead reported, so only the first
						// data_length bytes are passed on.
						int data_length = _serialPort.Read(buffer, 0, bytes);
	                    if (data_length > 0)
						    DataReceived?.Invoke(buffer.Take(data_length).ToArray());
					}
				}
				else
				{
					timer.Stop();
					PortClosed?.Invoke();
				}
			}
			finally { System.Threading.Monitor.Exit(timer); }
		}

		private void LoadConfig()
		{
			XmlDocument xml = new() { PreserveWhitespace = false };
			try
			{
				xml.Load("uartCfg.xml");
				XmlNode node = xml.SelectSingleNode("/uart/PortName");
				PortName = node.InnerText;
				node = xml.SelectSingleNode("/uart/BaudRate");
				// A missing element leaves node null and the access throws; only
				// FileNotFoundException is caught, so that error leaves this method.
				BaudRate = int.Parse(node.InnerText);
				node = xml.SelectSingleNode("/uart/Parity");
				// Enums are stored as their integer values, matching SaveCfg; for example
				// Parity.None is 0 and StopBits.One is 1.
				Parity = (Parity)int.Parse(node.InnerText);
				node = xml.SelectSingleNode("/uart/StopBits");
				StopBits = (StopBits)int.Parse(node.InnerText);
				node = xml.SelectSingleNode("/uart/DataBits");
				DataBits = int.Parse(node.InnerText);
				node = xml.SelectSingleNode("/uart/Handshake");
				Handshake = (Handshake)int.Parse(node.InnerText);
			}
			catch (System.IO.FileNotFoundException) { }
		}

		private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			SerialPort serialPort = (SerialPort)sender;
			int bytes = serialPort.BytesToRead;
			byte[] buffer = new byte[bytes];
			serialPort.Read(buffer, 0, bytes);
			DataReceived?.Invoke(buffer);
		}

		public void Open()
		{
			// The timer starts once Open has returned, however long that takes; if Open throws,
			// the next tick raises PortClosed.
			try { _serialPort.Open(); }
			finally { timer.Start(); }
		}

		public void Close()
		{
			try
			{
				if (_serialPort.IsOpen)
				{
					// The timer stop and port close run on a new thread, so Close returns before
					// the port is closed.
					new System.Threading.Thread(() =>
					{
						timer.Stop();
						_serialPort.Close();
					}).Start();
				}
			}
			catch (Exception)
			{
				timer.Stop();
			}
		}

		public void Write(byte[] bytes)
		{
			try
			{
				// Failures, including the 500 ms write timeout, are written to Trace and not
				// thrown.
				_serialPort.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
			}
		}

		public byte[] Read()
		{
			byte[] recv = new byte[1024];
			try
			{
				// A read that gets no data within the 100 ms ReadTimeout is traced instead of
				// thrown.
				_serialPort.Read(recv, 0, recv.Length);
			}
			catch (TimeoutException e)
			{
				Trace.WriteLine(e.Message);				
			}
			return recv;
		}

		public override string ToString()
		{
			return "uart";
		}

		internal void SaveCfg()
		{
			var document = new XmlDocument();

			XmlDeclaration dec = document.CreateXmlDeclaration("1.0", "utf-8", null);

			document.AppendChild(dec);

			XmlElement root = document.CreateElement("", "uart", "");
			document.AppendChild(root);

			XmlElement portname_node = document.CreateElement("PortName");
			portname_node.InnerText = PortName;
			root.AppendChild(portname_node);

			XmlElement baudrate_node = document.CreateElement("BaudRate");
			baudrate_node.InnerText = BaudRate.ToString();
			root.AppendChild(baudrate_node);

			XmlElement parity_node = document.CreateElement("Parity");
			parity_node.InnerText = ((int)Parity).ToString();
			root.AppendChild(parity_node);

			XmlElement stopbit_node = document.CreateElement("StopBits");
			stopbit_node.InnerText = ((int)StopBits).ToString();
			root.AppendChild(stopbit_node);

			XmlElement databit_node = document.CreateElement("DataBits");
			databit_node.InnerText = DataBits.ToString();
			root.AppendChild(databit_node);

			XmlElement handshake_node = document.CreateElement("Handshake");
			handshake_node.InnerText = ((int)Handshake).ToString();
			root.AppendChild(handshake_node);
			// Saved to the same relative path that LoadConfig reads, resolved against the working
			// directory.
			document.Save("uartCfg.xml");
		}

		internal void ShowCfgDialog(PortForm portForm)
		{
			new UartForm(this).ShowDialog(portForm);
		}
	}
}
