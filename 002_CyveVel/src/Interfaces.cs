/*
 * Declares the dispatch interfaces, each with a fixed GUID, through which a COM host reaches this
 * library's classes late-bound, by member name. It also declares the event delegates and three
 * internal holders passed between the file list, its files and their background worker.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveVel
{
    // COM interfaces of the PDF, barcode, file-list, viewer, cSeres and payment classes: each holds
    // its class's public members. The *_Events interfaces of classes that raise no event are empty.

    [ComVisible(true), Guid("6DA2EE11-26D7-4132-BF22-439E199A6AE6"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEPDFContents
    {
        EPDFPage GetPage(int Page);
        int ImgRenderQuality { get; set; }
        string PdfFile { get; set; }
        int PageCount { get; }
        Bitmap GetPageBitmap(int page);
        int GetPageBitmapPointer(int page);
        double Convert_Pix_Mm(int inPix);
        int Convert_Mm_Pix(double inMM);
        void Dispose();
    }

    [ComVisible(true), Guid("447482E6-C6E6-4AF5-9468-C4D2CF44F2E4"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEPDFContents_Events { }

    [ComVisible(true), Guid("EF37BCBD-FC95-4141-BB8E-19B74C7C642F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEPDFImgObject
    {
        double PosX { get; }
        double PosY { get; }
        double Area { get; }
        string FileExtension { get; }
        Bitmap Bitmap { get; }
        int CompareTo(object obj);
    }

    [ComVisible(true), Guid("05B880A0-FF67-493A-8BD1-5889B8A81887"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEPDFPage_Events { }

    [ComVisible(true), Guid("3C850507-B5A4-48C3-BF28-FB06920EB90F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEBarCode
    {
        string BarCodeType { get; }
        string BarcodeContent { get; }
        int CompareTo(object obj);
    }

    [ComVisible(true), Guid("65A937ED-14F0-4CBF-8892-76AA71F3AEDF"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEBarCode_Events { }

    [ComVisible(true), Guid("4FF4082F-EC0B-42B3-8E15-C152DC376040"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQR_VbFile
    {
        /// <summary>
        /// ARGB colour of the file's row; 0 means the default text colour, as FileViewer reads it.
        /// </summary>
        int Color { get; set; }
        void Terminate();
        string[] GetPageFiles();
        string FileSee { get; set; }
        string Info { get; set; }
        string DateMod { get; set; }
        string FileComp { get; set; }
        string FileTag { get; set; }
        string QRCodes { get; set; }
        /// <summary>
        /// 0 while the file's codes are not yet read; FileViewer hides such files when ShowNaoProc
        /// is false.
        /// </summary>
        int State { get; set; }
        /// <summary>
        /// The folder of the file's page images, the one FilePreviewer watches.
        /// </summary>
        string TempPath { get; set; }
        void KillTempDir();
        void CancelWorker();
        bool IsWorkerBusy();
        bool Removed { get; set; }
    }

    [ComVisible(true), Guid("E2C37173-B6B0-4EDC-8384-2CECBC2AF8CF"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQR_VbFile_Events { }

    [ComVisible(true), Guid("76614882-AAA6-4F41-AD49-AC2698828CA8"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQR_VbFileList
    {
        void ClearList();
        int FileCount { get; }
        QR_VbFile GetElementByKey(string fileName);
        string[] GetKeys();
        bool SetPath(string iPath);
        void AddItemToList(string fName);
        void RemoveFileFromList(string fName);
        void RaiseFileDeleted();
        void SetFSWEvents(bool Liga);
        bool BrowseForFolder(ref string SelectedPath, bool ShowNewFolderButtton);
    }

    [ComVisible(true), Guid("5238C1E9-27B3-4AD8-9A24-119C964952E2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IQR_VbFileListEvents
    {
        void FileAdded(string FileName);
        void FileProcessed(string FileName);
        void FileChanged(string FileName);
        void FileRemoved(string FileName);
    }

    [ComVisible(true), Guid("17863638-3E6D-499F-9FE2-54B49B6F8642"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISIBSGateway_Events { }

    [ComVisible(true), Guid("0E24F852-4822-4C03-9E0D-16C0299946B3"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IcSeres
    {
        string ListaStatus();
    }

    /// <summary>EvFileViewer's members are its events (iEvFileViewer_Events).</summary>
    [ComVisible(true), Guid("1E83203B-948B-4BFF-B8DD-AFD391514FEC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iEvFileViewer { }

    public delegate void FileSelected_EventHandler(String FileName);
    /// <summary>
    /// Checked is passed by ref so the handler can overrule the new check state; FileViewer writes
    /// the returned value back to the box.
    /// </summary>
    public delegate void AfterFileChecked_EventHandler(int Index, ref bool Checked);

    /// <summary>A file of a list, as handed to cFileList_ElementChangedHandler.</summary>
    internal class cFile
    {
        public string FileName;
    }

    /// <summary>What QR_VbFile's worker waits for: the helper's output folder and process.</summary>
    internal class bgArgs
    {
        public string path;
        public Process proc;
        /// <summary>
        /// key and index identify the file in its list when the worker reports back.
        /// </summary>
        public string key;
        public int index;
    }

    /// <summary>What QR_VbFile's worker hands back: the codes read, each followed by [NEW_BAR_CODE].</summary>
    internal class CodeProcessCompleted
    {
        /// <summary>
        /// index and FileName identify the file the codes belong to.
        /// </summary>
        public int index;
        public string FileName;
        public StringBuilder QRCodes = new StringBuilder();
    }
}
