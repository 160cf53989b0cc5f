/*
 * Exposes a COM-visible class whose events COM clients can sink, plus internal Raise methods that
 * other code in the assembly calls to fire them. Each Raise method checks for subscribers first,
 * because an event with none is null and invoking it would throw. The list-clear and focus raisers
 * let handler exceptions reach the caller, while every other raiser swallows them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

using System.Runtime.InteropServices;

namespace CyveVel
{
    #region eventos
    // ComSourceInterfaces publishes the events through the iEvFileViewer_Events source interface,
    // and ClassInterfaceType.None means COM clients reach the members only through the interfaces
    // the class implements.
    [
        ComSourceInterfaces(typeof(iEvFileViewer_Events)),
        ClassInterface(ClassInterfaceType.None),
        Guid("087E938B-8477-4A1D-A973-FEB7CF8D0FD4"),
        ComVisible(true)
        ]
    #endregion
    public class EvFileViewer : iEvFileViewer
    {
        #region eventos
        public event FileSelected_EventHandler FileSelected;
        public event PathSelected_EventHandler PathSelected;
        public event OnEnter_EventHandler OnEnter;
        public event OnEscape_EventHandler OnEscape;
        public event OneFileProcessed_EventHandler OneFileProcessed;
        public event AfterFileChecked_EventHandler AfterFileChecked;
        public event ListClear_EventHandler ListClear;
        public event VBGotFocus vbGotFocus;
        public event VBLostFocus vbLostFocus;
        #endregion

        internal void RaiseListClear()
        {
            if (ListClear != null)
            {
                ListClear();
            }
        }

        internal void RaiseVBGotFocus()
        {
            if (vbGotFocus != null)
            {
                vbGotFocus();
            }
        }

        internal void RaiseVBLostFocus()
        {
            if (vbLostFocus != null)
            {
                vbLostFocus();
            }
        }

        /// <summary>
        /// Checked is passed by reference, so a handler can change it and the caller reads the new
        /// value afterwards; if a handler throws after assigning it, the assigned value is kept.
        /// </summary>
        internal void RaiseAfterFileChecked(int Index, ref bool Checked)
        {
            try
            {

                if (AfterFileChecked != null)
                {
                    AfterFileChecked(Index, ref Checked);
                }
            }
            catch { }
        }

        internal void RaiseOneFileProcessed(int Index, string FileName)
        {
            try
            {
                if (OneFileProcessed != null)
                {
                    OneFileProcessed(Index, FileName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Any exception from a FileSelected handler is discarded here, so the calling code carries
        /// on as if the event had completed.
        /// </summary>
        internal void RaiseFileSelected(String FileName)
        {
            try
            {
                if (FileSelected != null)
                {
                    FileSelected(FileName);
                }
            }
            catch
            { }
        }

        internal void RaisePathSelected(String Path)
        {
            try
            {
                if (PathSelected != null)
                {
                    PathSelected(Path);
                }
            }
            catch
            { }
        }

        internal void RaiseOnEnter()
        {
            try
            {
                if (OnEnter != null)
                {
                    OnEnter();
                }
            }
            catch { }
        }

        internal void RaiseOnEscape()
        {
            try
            {
                if (OnEscape != null)
                {
                    OnEscape();
                }
            }
            catch { }
        }
    }
}
