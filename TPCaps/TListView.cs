/*
 * Extends a list view of sensor entries with serial-data handling. Bytes from the assigned port
 * are gathered into a buffer, cut into fixed-layout frames and queued; a background loop, started
 * on each port-open event, hands every frame to all sensors and to the MCU descriptor. The receive
 * path and that loop share a concurrent queue and an auto-reset event. The Delete key removes
 * selected sensors while the port is closed. A nested parser handles a separate byte-stuffed
 * format and reports through its DataGot event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Communication;
using Utils;

namespace TPCaps
{
    public class TListView : ListView
    {
        public class DataGetter
        {
            /// <summary>
            /// OUT hunts for a 0x55, ASK skips repeated 0x55 and consumes the first other byte,
            /// HEAD2 takes the length byte, and LOAD fills the body.
            /// </summary>
            enum FrameState
            {
                ASK = 0x00,
                HEAD2,
                LOAD,
                OUT
            }
            enum StuffState
            {
                IN = 0x00,
                OUT
            }
            private byte[]? data;
            private int len;
            private int i;
            private FrameState State { get; set; } = FrameState.OUT;
            private StuffState InStuff { get; set; } = StuffState.OUT;
            public event Action<byte[]>? DataGot;

            /// <summary>
            /// Bytes are fed one at a time and state lives in the fields, so a frame may span
            /// calls. A frame is 0x55, one other byte, a length L, then L body bytes in which a
            /// literal 0x55 is doubled. The delivered array holds L in slot 0 and then the body,
            /// and it is raised only when the byte after the body arrives. For example, 55 AA 03 11
            /// 55 55 22 followed by any byte yields {03, 11, 55, 22}.
            /// </summary>
            public void Get(byte[] buf)
            {
                foreach (byte b in buf)
                {
                    switch (State)
                    {
                        case FrameState.OUT:
                            if (b == 0x55)
                            {
                                State = FrameState.ASK;
                            }
                            break;
                        case FrameState.ASK:
                            if (b != 0x55)
                            {
                                State = FrameState.HEAD2;
                            }
                            break;
                        case FrameState.HEAD2:
                            State = FrameState.LOAD;
                            len = b;
                            data = new byte[len + 1];
                            i = 0; data[i++] = b;
                            break;
                        case FrameState.LOAD:
                            if (i < len + 1)
                            {
                                if (b == 0x55)
                                {
                                    if (InStuff == StuffState.IN)
                                    {
                                        InStuff = StuffState.OUT;
                                        data![i++] = b;
                                    }
                                    else if (InStuff == StuffState.OUT)
                                    {
                                        InStuff = StuffState.IN;
                                    }
                                    break;
                                }
                                // A single 0x55 followed by any other byte starts a new frame: the
                                // current buffer, possibly short, is delivered, and the next byte
                                // is read as the length.
                                if (InStuff == StuffState.IN)
                                {
                                    InStuff = StuffState.OUT;
                                    DataGot?.Invoke(data!);
                                    State = FrameState.HEAD2;
                                }
                                else
                                {
                                    data![i++] = b;
                                }
                            }
                            else
                            {
                                DataGot?.Invoke(data!);
                                if (b == 0x55)
                                {
                                    State = FrameState.ASK;
                                }
                                else
                                {
                                    State = FrameState.OUT;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        private CommPort? _port;
        public CommPort? Port
        {
            get => _port;
            set{  
                if(_port != value)
                {
                    _port = value;
                    _port!.ComRcvDataHandler += ComRcvDataHandler;
                    _port.PortOpened += Port_PortOpened;
                }
            }
        }

        public TListView()
        {
            KeyUp += TListView_KeyUp;
        }

        private void Port_PortOpened()//开始处理数据
        {
            // One parse loop per open; it exits once the port leaves OPENED.
            Task.Run(() =>//启动数据更新线程
            {
                ParseFrames();
            });
        }

        private void TListView_KeyUp(object? sender, KeyEventArgs e)
        {
            if(e.KeyData == Keys.Delete)
            {
                // Removal happens only when the port is not open; while it is open, ParseFrames
                // enumerates TSensorMgr.Sensors on other threads.
                if(Port!.State != State.OPENED)
                {
                    foreach (ListViewItem item in SelectedItems)
                    {

                        if (item.Tag is TSensorDes ss)
                        {
                            Items.Remove(item);
                            ss.baseForm!.Dispose();
                            TSensorMgr.RemoveSensor(ss);
                        }
                    }
                }
            }
        }
        private void ComRcvDataHandler(byte[] bytes)
        {
            // Each received chunk is handled on the receiving thread, so chunks reach
            // ReArrangeFrame in the order they arrived.
            ReArrangeFrame(bytes);
        }

        /// <summary>
        /// Holds bytes between calls until a whole frame is present; it is only touched while the
        /// lock on this is held.
        /// </summary>
        readonly List<byte> rcvbuf= new ();
        /// <summary>
        /// ReArrangeFrame fills this queue and ParseFrames drains it; the event wakes the consumer
        /// after each enqueue.
        /// </summary>
        readonly ConcurrentQueue<byte[]> frame_queue = new ();
        readonly EventWaitHandle waitHandle = new AutoResetEvent(false);
        private void ReArrangeFrame(byte[] bytes)
        {
            // A call that arrives while another holds the lock waits for it, so no bytes are lost.
            if (Monitor.TryEnter(this, Timeout.Infinite))
            {
                try
                {
                    rcvbuf.AddRange(bytes);
                    while (rcvbuf.Count > 3)
                    {
                        // A frame is 0x55 0xAA, a length byte L from 8 to 10, then L more bytes.
                        // The L−2 bytes after the header are queued and the last two are dropped;
                        // for L = 9 the frame is 12 bytes and bytes 3 to 9 are queued.
                        if (rcvbuf[0] == 0x55 && rcvbuf[1] == 0xAA &&
                            0x0a >= rcvbuf[2] && rcvbuf[2] >= 0x08)
                        {
                            int fLen = rcvbuf[2] + 3;
                            if (rcvbuf.Count < fLen)
                            {
                                // The bytes of an incomplete frame stay in rcvbuf for the next
                                // call, and the finally block still releases the lock.
                                return;
                            }
                            byte[] frame = rcvbuf.GetRange(3, rcvbuf[2]-2).ToArray();
                            frame_queue.Enqueue(frame);
                            waitHandle.Set();
                            rcvbuf.RemoveRange(0, fLen);
                        }
                        else
                        {
                            _ = RLog.Log.Instance().Info(rcvbuf);
                            // Resynchronises at the next 0x55. With one at index 0 whose header
                            // failed, or none at all (index −1), exactly one byte is removed per
                            // pass; for 12 34 55 AA the two leading bytes go.
                            int offset = rcvbuf.FindIndex(x => x == 0x55);
                            int rm_len = Math.Max(1, offset);
                            if(offset>rcvbuf.Count)
                            {
                                rm_len = rcvbuf.Count;
                            }
                            _ = RLog.Log.Instance().Info($"remove {rm_len} bytes");
                            rcvbuf.RemoveRange(0, rm_len);
                        }
                    }
                }
                catch (Exception e)
                {
                    _ = RLog.Log.Instance().Info(e);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                _ = RLog.Log.Instance().Info("over flow ");
            }
        }

        private void ParseFrames()
        {
            // The wait below times out after 200 ms even with no frames, so the port state is
            // re-checked at least that often and the loop ends after the port closes.
            while (_port!.State == State.OPENED)
            {
                if (frame_queue.TryDequeue(out var data))
                {
                    // Parallel.ForEach returns only after every sensor has parsed this frame,
                    // while the MCU parse runs as its own task and may overlap the next frame; all
                    // parsers receive the same array instance.
                    Parallel.ForEach(TSensorMgr.Sensors,(sensor) =>
                    {
                        sensor.ParseData(data);
                    });
                    _ = Task.Run(() =>
                      {
                          TSensorMgr.Mcu!.ParseData(data);
                      });
                }
                else
                {
                    waitHandle.WaitOne(200);
                }
            }
        }
    }
}
