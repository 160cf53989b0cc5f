/*
 * Declares the late-bound COM interface of a file list viewer. Callers address files by integer
 * index to read and set each file's tag, state, info text, QR-code string, check mark and color,
 * and they drive selection, refresh and barcode processing. EventSource exposes the object that
 * raises the viewer's events. Property accessors repeat their property's DispId so that get and
 * set dispatch under one number.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace CyveVel
{
	[Guid("CA292898-77EB-4F87-BE40-AB322E360823")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface iFileViewer
	{
		/// <summary>
		/// DispId 0 is the COM default-member id, so a late-bound caller that reads or assigns the
		/// object itself reaches InitialDir.
		/// </summary>
		[DispId(0)]
		String InitialDir { [DispId(0)] get; [DispId(0)] set; }

		[DispId(1)]
		EvFileViewer EventSource { [DispId(1)] get; }

		[DispId(2)]
		int FileCount { [DispId(2)] get; }

		[DispId(3)]
		int CurrentFile { [DispId(3)] get; }

		/// <summary>
		/// Idx has no declared base or range here, so check the implementation before relying on 0-
		/// or 1-based indexing or on out-of-range behaviour.
		/// </summary>
		[DispId(4)]
		string GetFileName(int Idx);

		[DispId(5)]
		void SelectFile(int Idx);

		[DispId(6)]
		int CurrentWidth { [DispId(6)] get; }

		[DispId(7)]
		int CurrentHeight { [DispId(7)] get; }

		[DispId(8)]
		EBarCodeProcessor BarCodeContents { [DispId(8)] get; }

		[DispId(9)]
		void ProcessBarCodesInDocument(Boolean tentaOutros);

		[DispId(10)]
		void DoRefresh();

		[DispId(11)]
		Boolean SelectNextFile();

		[DispId(12)]
		void ChangeItemColor(int Idx, int R, int G, int B);

		[DispId(13)]
		void SetFileTag(int Idx, String Tag);

		[DispId(14)]
		String GetFileTag(int Idx);

		[DispId(15)]
		String CurrentPath { [DispId(15)] get; }

        [DispId(16)]
        String GetFileFullName(int Idx);

        [DispId(17)]
        void RemoveFileFromList(int Idx);

        [DispId(18)]
        void DoSetFocus();

        [DispId(19)]
        String GetFileState(int Idx);

        [DispId(20)]
        String GetFileQRCodes(int Idx);

        [DispId(21)]
        void SetFileListEnabled(Boolean iEnabled);

        [DispId(22)]
        String GetFileInfo(int Idx);

        [DispId(23)]
        void SetFileInfo(int Idx, String FileInfo);

        [DispId(24)]
        void SetFileQRCodes(int Idx, String QRCodes);

		[DispId(25)]
		Boolean OnContextExecuting { [DispId(25)] get; }

        [DispId(26)]
        void SetFileChecked(int Idx, Boolean check);

        [DispId(27)]
        Boolean IsFileChecked(int Idx);

        [DispId(28)]
        void SetFSWEvents(Boolean Liga);

        [DispId(29)]
        Boolean HasPendingWorkers();

        [DispId(30)]
        void CancelWorkers();

        [DispId(31)]
        int FileNameWidth { [DispId(31)] get; [DispId(31)] set; }

        [DispId(32)]
        int FileInfoWidth { [DispId(32)] get; [DispId(32)] set; }

        [DispId(33)]
        void AddItemToList(String fName);

        [DispId(34)]
        int FileDateWidth { [DispId(34)] get; [DispId(34)] set; }

        [DispId(35)]
        void SetFileState(int Idx, string State);

        [DispId(36)]
        Boolean ShowNaoProc { [DispId(36)] get; [DispId(36)] set; }

        [DispId(37)]
        int FileListCount { [DispId(37)] get; }

        [DispId(38)]
        int Hwnd { [DispId(38)] get; }

        [DispId(39)]
        int LvwHwnd { [DispId(39)] get; }

        [DispId(40)]
        bool TabStop { [DispId(40)] get; [DispId(40)] set; }

        /// <summary>
        /// PosX and PosY are passed by reference, so the caller's own variables serve as both input
        /// and output.
        /// </summary>
        [DispId(41)]
        void LvwPointToScr(ref int PosX, ref int PosY);

        /// <summary>
        /// The colour comes back through the three ref ints, mirroring the R, G and B inputs of
        /// ChangeItemColor.
        /// </summary>
        [DispId(42)]
        void GetItemColor(int Idx, ref int R, ref int G, ref int B);

        [DispId(43)]
        void Terminate();

        [DispId(44)]
        String ActiveControlName();
    }
}
