/*
 * Declares the viewer's event dispatch interface; its members carry no DispId, so reordering them
 * can change their automatically assigned ids.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
	[Guid("64E67908-26ED-4C9F-9D7E-14C9E9B5AF1D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface iEvFileViewer_Events
	{
		void FileSelected(String FileName);
		void PathSelected(String Path);
		void OnEnter();
		void OnEscape();
		void OneFileProcessed(int Index, String FileName);
		/// <summary>
		/// Checked is passed by reference, so a handler can alter it.
		/// </summary>
		void AfterFileChecked(int Index, ref bool Checked);
		void ListClear();
		void vbGotFocus();
		void vbLostFocus();
	}
}
