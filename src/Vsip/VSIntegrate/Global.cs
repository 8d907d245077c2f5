/*
 * A disposable helper swaps the Windows Forms cursor for the length of a using block, and
 * disposing it puts back the cursor that was current when it was created.
 */
using System;
using System.Windows.Forms;


namespace Vsip.VSIntegrate {
    class Global {
        public Global() { }

        internal class WaitCursor : IDisposable {
            Cursor oldCursor;

            public WaitCursor()
                : this(Cursors.WaitCursor) {
            }

            public WaitCursor(Cursor cursor) {
                oldCursor = Cursor.Current;
                Cursor.Current = cursor;
            }

            #region IDisposable Members

            /// <summary>
            /// Restores the cursor only once; the field is cleared, so later calls do nothing.
            /// </summary>
            public void Dispose() {
                if (oldCursor != null) {
                    Cursor.Current = oldCursor;
                    oldCursor = null;
                }
            }
            #endregion
    }
    }
}
