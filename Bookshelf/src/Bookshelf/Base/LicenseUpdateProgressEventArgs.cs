/*
 * Progress event data: a message and a position within a maximum, all fixed at construction, plus
 * a Cancel flag that starts false.
 */
namespace Bookshelf.Base
{
    using System;
    using System.Runtime.InteropServices;

    public sealed class LicenseUpdateProgressEventArgs : EventArgs
    {
        private string fMsg;
        private int fMax;
        private int fPos;
        private bool fCancel;

        public LicenseUpdateProgressEventArgs(string inMsg, int inMax, int inPos)
        {
            this.fMsg = inMsg;
            this.fMax = inMax;
            this.fPos = inPos;
            this.fCancel = false;
        }

        public int Max
        {
            get { return this.fMax; }
        }

        public int Pos
        {
            get { return this.fPos; }
        }

        public string Message
        {
            get { return this.fMsg; }
        }

        /// <summary>
        /// Cancel is the only settable member, so a handler can pass a value back through the
        /// shared instance; U1 marshals it as a one-byte boolean.
        /// </summary>
        public bool Cancel
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.fCancel; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { this.fCancel = value; }
        }
    }
}
