/*
 * Carries the bytes from one receive-thread read to Received handlers; the array is exposed
 * exactly as it was given.
 */
using System;

namespace Calderix.Communication
{
    class FtdiRxEventArgs : EventArgs
    {
        byte[] buffer;

        public FtdiRxEventArgs(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public byte[] Buffer
        {
            get { return buffer; }
        }
    }
}
