namespace Bookshelf.Base
{
    using System;

    /// <summary>A drive that came or went (its root, e.g. "E:\").</summary>
    public sealed class DeviceEventArgs : EventArgs
    {
        private readonly string fDrive;

        public DeviceEventArgs(string inDrive)
        {
            fDrive = inDrive;
        }

        public string Drive
        {
            get { return fDrive; }
        }
    }
}
