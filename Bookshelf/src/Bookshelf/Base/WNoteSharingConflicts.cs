/*
 * Walks a native ConflictList with a cursor that starts at position 0. Next and Previous move the
 * cursor but never take it outside the list. The highlight and winner methods read the int stored
 * at the cursor as a conflict index and pass it to Module1 routines. WebServiceFailedEventArgs is
 * a separate message-only event type that only this assembly can create.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms;
using boost;
using std;
namespace Bookshelf.Base
{
    public sealed class WNoteSharingConflicts : EventArgs
    {
        private unsafe ConflictList* fConflicts;
        private int fPos;

        public unsafe WNoteSharingConflicts(ConflictList* conflicts)
        {
            fConflicts = conflicts;
            fPos = 0;
        }

        public unsafe int Count
        {
            get
            {
                return (int)Module1.llf(fConflicts);
            }
        }

        public unsafe int Remaining
        {
            get
            {
                // The current entry counts as remaining: with three conflicts and the cursor at 0,
                // this returns 3.
                return (int)Module1.llf(fConflicts) - fPos;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Next()
        {
            // Steps forward and undoes the step if it passes the last entry, so the cursor stays
            // put and false is returned. With three conflicts, Next at position 2 tries 3, undoes
            // it and returns false.
            fPos++;
            if(fPos >= (int)Module1.llf(fConflicts))
            {
                fPos--;
                return false;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Previous()
        {
            // Mirror of Next: at position 0 the decrement to -1 is undone and false is returned.
            fPos--;
            if(fPos < 0)
            {
                fPos++;
                return false;
            }
            return true;
        }

        public unsafe WAnnotation LocalHighlight()
        {
            return new WAnnotation(Module1.lmz(*(int*)Module1.llg(fConflicts, (uint)fPos)));
        }

        public unsafe WAnnotation ServerHighlight()
        {
            return new WAnnotation(Module1.lmy(*(int*)Module1.llg(fConflicts, (uint)fPos)));
        }

        public unsafe void SetWinnerLocal()
        {
            int conflictIndex = *(int*)Module1.llg(fConflicts, (uint)fPos);
            // Passes the index with the same lmz value that LocalHighlight wraps; SetWinnerServer
            // does the same with lmy.
            Module1.lmx(conflictIndex, Module1.lmz(conflictIndex));
        }

        public unsafe void SetWinnerServer()
        {
            int conflictIndex = *(int*)Module1.llg(fConflicts, (uint)fPos);
            Module1.lmx(conflictIndex, Module1.lmy(conflictIndex));
        }
    }

    public sealed class WebServiceFailedEventArgs : EventArgs
    {
        private string fMessage;
        public string Message
        {
            get { return fMessage; }
        }

        internal WebServiceFailedEventArgs(string message)
        {
            fMessage = message;
        }
    }
}
