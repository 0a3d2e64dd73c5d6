/*
 * Opens a USB serial adapter by serial number through the FTD2XX library and configures it for 8
 * data bits, 1 stop bit, no parity, 19200 baud and no flow control. A background thread waits on a
 * driver event handle and delivers received bytes or line-status errors as events. Open and
 * initFtdi build the port and then hand the shared event handle to the driver. Until that handle
 * exists, the receive loop sleeps in 100 ms steps, and after that it waits on the handle in 100 ms
 * slices so End can stop it. lockObject serializes driver calls among Open, Close, Write and the
 * receive thread, and Received and FrameError handlers run on that thread while the lock is held.
 * A failed write or read closes the port, and only a later Open call reopens it.
 */
using FTD2XX_NET;
using System;
using System.IO;
using System.Threading;

namespace Calderix.Communication
{
    internal delegate void FtdiRxEventHandler(object sender, FtdiRxEventArgs e);

    internal class Ftdi
    {
        /// <summary>
        /// A new wrapper is created by initFtdi each time it finds ftd2xx.dll in the system folder;
        /// it stays null if the library was never found.
        /// </summary>
        FTDI ftdi;
        /// <summary>
        /// Set from initFtdi's result by Open and cleared by Close; IsOpen also asks the driver.
        /// </summary>
        bool ftdiOpen = false;
        object lockObject = new object();
        Thread rxThread;
        /// <summary>
        /// Created on the first successful configuration and then kept for good; the receive loop
        /// treats null as "never opened yet".
        /// </summary>
        EventWaitHandle dataReceivedHandle;
        /// <summary>
        /// Cleared by End; both waits in the loop time out after 100 ms, so the thread exits within
        /// about that time.
        /// </summary>
        bool run = true;

        /// <summary>
        /// The receive thread starts even when enabled is false or opening fails; it idles until a
        /// later Open creates the event handle. Making it a background thread keeps it from holding
        /// the process open.
        /// </summary>
        public Ftdi(string serial, bool enabled)
        {
            if (enabled)
            {
                Open(serial);
            }

            rxThread = new Thread(rxThreadLoop);
            rxThread.Name = String.Format("FTDI RX Thread {0}", serial);
            rxThread.IsBackground = true;
            rxThread.Start();
        }

        /// <summary>
        /// Must run after the device is open, which initFtdi ensures by calling it last. Auto-reset
        /// means each successful WaitOne consumes one signal.
        /// </summary>
        private void initDataReceivedHandle()
        {
            // One handle serves every reopen, so none is left behind undisposed.
            if (dataReceivedHandle == null)
            {
                dataReceivedHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            }
            ftdi.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR | FTDI.FT_EVENTS.FT_EVENT_LINE_STATUS, dataReceivedHandle);
        }

        /// <summary>
        /// Get the FTDI open state
        /// </summary>
        public bool IsOpen
        {
            // The && short-circuits, so ftdi is not touched while ftdiOpen is false, including
            // before any wrapper exists.
            get { return (ftdiOpen && ftdi.IsOpen);  }
        }

        /// <summary>
        /// close ftdi port
        /// </summary>
        public void Close()
        {
            lock (lockObject)
            {
                // The flag is cleared before the driver call, so IsOpen reports closed even if
                // Close throws; the exception is only logged.
                ftdiOpen = false;
                try
                {
                    if (ftdi != null)
                    {
                        ftdi.Close();
                    }
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.WriteLine(String.Format("Ftdi.Open: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// open ftdi port
        /// </summary>
        /// <param name="serial"></param>
        public void Open(string serial)
        {
            // A call while already open does nothing. If initFtdi throws, the assignment is
            // skipped and ftdiOpen stays false.
            if (ftdiOpen == false)
            {
                lock (lockObject)
                {
                    try
                    {
                        ftdiOpen = initFtdi(serial);
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.WriteLine(String.Format("Ftdi.Open: {0}", ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// write buffer to ftdi port
        /// </summary>
        public bool Write(byte[] buffer)
        {
            // Returns false without touching the driver when not open.
            if (ftdiOpen)
            {
                uint bytesWritten = 0;

                FTDI.FT_STATUS ftdiStatus = FTDI.FT_STATUS.FT_OTHER_ERROR;
                lock (lockObject)
                {
                    ftdiStatus = ftdi.Write(buffer, buffer.Length, ref bytesWritten);
                }

                // The whole buffer must go out. For example, a 12-byte buffer with bytesWritten of
                // 8 counts as a failure.
                if (ftdiStatus == FTDI.FT_STATUS.FT_OK && buffer.Length == bytesWritten)
                {
                    return true;
                }
                else
                {
                    // Any failure closes the port, so every later Write returns false until Open
                    // succeeds again.
                    Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Raised on the receive thread with null event args.
        /// </summary>
        public event EventHandler FrameError;
        /// <summary>
        /// Each raise carries a freshly allocated array holding exactly the bytes of one read.
        /// </summary>
        public event FtdiRxEventHandler Received;

        private void rxThreadLoop()
        {
            uint bytesAvailable = 0;
            uint eventType = 0;
            byte errors = 0;

            while (run)
            {
                if (dataReceivedHandle == null)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // The timeout lets the loop recheck run even when no data arrives.
                if (dataReceivedHandle.WaitOne(100))
                {
                    lock (lockObject)
                    {
                        bytesAvailable = 0;
                        eventType = 0;
                        // The returned status is ignored; if eventType stays 0, the else branch
                        // below tries a read.
                        ftdi.GetEventType(ref eventType);
                        // A line status event is handled alone, and no data is read in this pass.
                        if ((eventType & FTDI.FT_EVENTS.FT_EVENT_LINE_STATUS) == FTDI.FT_EVENTS.FT_EVENT_LINE_STATUS)
                        {
                            bool error = false;
                            FTDI.FT_STATUS ftStatus = ftdi.GetLineStatus(ref errors);
                            if (ftStatus == FTDI.FT_STATUS.FT_OK)
                            {
                                // Every listed status bit discards the receive buffer, but only
                                // a framing error raises FrameError.
                                if ((errors & FTDI.FT_LINE_STATUS.FT_FE) == FTDI.FT_LINE_STATUS.FT_FE)
                                {
                                    ftdi.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                                    error = true;
                                }

                                if ((errors & FTDI.FT_LINE_STATUS.FT_PE) == FTDI.FT_LINE_STATUS.FT_PE)
                                {
                                    ftdi.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                                }

                                if ((errors & FTDI.FT_LINE_STATUS.FT_BI) == FTDI.FT_LINE_STATUS.FT_BI)
                                {
                                    ftdi.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                                }

                                if ((errors & FTDI.FT_LINE_STATUS.FT_OE) == FTDI.FT_LINE_STATUS.FT_OE)
                                {
                                    ftdi.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                                }
                            }

                            if (error)
                            {
                                // Copying the delegate to a local first means a handler removed
                                // after the null check cannot cause a call on null.
                                EventHandler ev = FrameError;
                                if (ev != null)
                                {
                                    ev(this, null);
                                }
                            }
                        }
                        else
                        {
                            // Reached for received-character notifications and for any event
                            // without the line-status bit.
                            FTDI.FT_STATUS ftStatus = ftdi.GetRxBytesAvailable(ref bytesAvailable);
                            if (ftStatus == FTDI.FT_STATUS.FT_OK && bytesAvailable > 0)
                            {
                                // Sized to the reported count; for example, 7 bytes available
                                // gives a 7-byte array.
                                byte[] buffer = new byte[bytesAvailable];
                                uint read = 0;
                                ftStatus = ftdi.Read(buffer, bytesAvailable, ref read);

                                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                                {
                                    // A short read drops the buffer without raising Received. The
                                    // continue leaves the lock and goes back to the run check.
                                    if (read != bytesAvailable)
                                        continue;

                                    FtdiRxEventHandler ev = Received;
                                    if (ev != null)
                                    {
                                        // The handler runs with lockObject held. A Write from the
                                        // same thread can re-enter the lock, but Writes from other
                                        // threads wait until the handler returns.
                                        ev(this, new FtdiRxEventArgs(buffer));
                                    }
                                }
                                else
                                {
                                    // A failed read closes the port. The loop keeps waiting on the
                                    // handle, which a reopen hands to the new port.
                                    Close();
                                }
                            }
                        }
                    }
                }
            }        
        }


        /// <summary>
        /// Returns true only when the library exists, the serial is non-empty, the device opens and
        /// the four settings below all return FT_OK.
        /// </summary>
        private bool initFtdi(string serial)
        {
            if (ftdi != null)
            {
                // Any previous device is closed first; a new wrapper object is built below.
                Close();
            }

            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OTHER_ERROR;

            string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\ftd2xx.dll";
            if (File.Exists(path))
            {
                ftdi = new FTDI();
            }

            if (ftdi != null)
            {
                // With a null or empty serial, ftStatus stays FT_OTHER_ERROR, so the check below
                // returns false.
                if (serial != null && serial != "")
                {
                    ftStatus = ftdi.OpenBySerialNumber(serial);
                }

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                ftStatus = ftdi.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_DATA_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                // set baudrate
                ftStatus = ftdi.SetBaudRate(19200);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                // set handshake
                ftStatus = ftdi.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0x11, 0x13);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                // set timeouts
                ftStatus = ftdi.SetTimeouts(50, 0);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }

                // The latency status is not checked. The event handle is registered only after
                // every checked setting has succeeded.
                ftStatus = ftdi.SetLatency(2);
                initDataReceivedHandle();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only stops the receive loop; the port stays as it is until Close is called.
        /// </summary>
        public void End()
        {
            run = false;
        }
    }
}
