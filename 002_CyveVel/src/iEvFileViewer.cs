/*
 * Declares the delegate types for the viewer's events. Most take no arguments or a single string.
 * Several share their names and signatures with methods of the COM events interface, such as
 * PathSelected and OneFileProcessed.
 */
using System;

namespace CyveVel
{
   public delegate void OnEnter_EventHandler();
   public delegate void OnEscape_EventHandler();
   public delegate void PathChanged_EventHandler(String path);
   public delegate void PathSelected_EventHandler(String Path);
   public delegate void MoveFilesFormShow_EventHandler();
   public delegate void MoveFilesCloseForm_EventHandler();

   public delegate void OneFileProcessed_EventHandler(int Index, String FileName);
   public delegate void ListClear_EventHandler();
   public delegate void VBGotFocus();
   public delegate void VBLostFocus();

   public delegate void QRFile_AddedEvHandler(String FileName);
   public delegate void QRFile_ChangedEvHandler(String FileName);
   public delegate void QRFile_ProcessedEvHandler(String FileName);
   public delegate void QRFile_RemovedEvHandler(String FileName);
   public delegate void TokenReceive(String token);
   /// <summary>
   /// This delegate is internal, so it stays off the COM-visible surface; it passes the changed
   /// cFile itself.
   /// </summary>
   internal delegate void cFileList_ElementChangedHandler(cFile changed);
   /// <summary>
   /// carimbo and imprime are both bool, so swapping them at a call site still compiles.
   /// </summary>
   public delegate void delContextMenu(bool carimbo, int x, int y, bool imprime);
}
