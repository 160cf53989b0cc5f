/*
 * Lists a folder's files from a QR_VbFileList in a ListView and previews the selected one, giving
 * a COM host index-based access to each file. Every ListView item's Tag holds the file's key in
 * mList, and FileAt and IndexOf use that Tag to map between a shown index and a QR_VbFile. List
 * events may arrive off the UI thread; OnUi moves them onto it, and they either update one row or
 * rebuild the whole list through DoRefresh. The mFilling flag keeps the selection and check
 * handlers quiet while rows are rebuilt or a check is set back. Terminate stops the watcher, the
 * helpers and the page folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyveVel
{
    /// <summary>
    /// The file-viewer control that a COM host puts on its form: the files of a folder (QR_VbFileList:
    /// PDF and image files, their codes read in the background) in a list with check boxes, and the
    /// selected file's pages in a FilePreviewer. Its events come out through EventSource.
    /// Idx is an index of the list as shown.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iEvFileViewer_Events))]
    [Guid("B65F50FE-E104-43E6-B179-0CD12C88CA3D")]
    public class FileViewer : UserControl, iFileViewer
    {
        /// <summary>
        /// Raises the events the COM host receives; EventSource hands out this same instance.
        /// </summary>
        private readonly EvFileViewer mEvents = new EvFileViewer();
        /// <summary>
        /// Holds the files; its keys are what each ListView item stores in Tag.
        /// </summary>
        private readonly QR_VbFileList mList = new QR_VbFileList();
        private readonly EBarCodeProcessor mBarCodes = new EBarCodeProcessor();
        private readonly ListView lvwFiles = new ListView();
        private readonly FilePreviewer preview = new FilePreviewer();
        private string mInitialDir = "";
        private bool mShowNaoProc = true;
        /// <summary>
        /// True while DoRefresh rebuilds rows or a host's answer is written back to a check box, so
        /// the handlers below neither reselect a file nor raise AfterFileChecked for changes made
        /// by this code.
        /// </summary>
        private bool mFilling = false;
        private bool mOnContextExecuting = false;

        public FileViewer()
        {
            lvwFiles.View = View.Details;
            lvwFiles.CheckBoxes = true;
            lvwFiles.FullRowSelect = true;
            lvwFiles.MultiSelect = false;
            lvwFiles.HideSelection = false;
            lvwFiles.Name = "lvwFiles";
            lvwFiles.Columns.Add("Ficheiro", 160);
            lvwFiles.Columns.Add("Info", 100);
            lvwFiles.Columns.Add("Data", 110);
            lvwFiles.Dock = DockStyle.Fill;
            preview.Dock = DockStyle.Fill;
            preview.Name = "preview";
            // FixedPanel.Panel1 keeps the list at its width when the control is resized, so the
            // preview takes any added room.
            SplitContainer split = new SplitContainer { Size = new Size(900, 500), FixedPanel = FixedPanel.Panel1, SplitterDistance = 420, Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(lvwFiles);
            split.Panel2.Controls.Add(preview);
            Controls.Add(split);
            Size = new Size(900, 500);

            // SelectedIndexChanged also fires when the old item loses its selection, with nothing
            // selected yet, hence the Count check.
            lvwFiles.SelectedIndexChanged += (s, e) => { if (!mFilling && lvwFiles.SelectedIndices.Count > 0) SelectFile(lvwFiles.SelectedIndices[0]); };
            lvwFiles.ItemChecked += lvwFiles_ItemChecked;
            lvwFiles.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return) mEvents.RaiseOnEnter();
                else if (e.KeyCode == Keys.Escape) mEvents.RaiseOnEscape();
            };
            lvwFiles.GotFocus += (s, e) => mEvents.RaiseVBGotFocus();
            lvwFiles.LostFocus += (s, e) => mEvents.RaiseVBLostFocus();
            // An added or removed file changes which rows exist and their order, so the list is
            // rebuilt; a changed file only needs its own row.
            mList.FileAdded += f => OnUi(DoRefresh);
            mList.FileChanged += f => OnUi(() => UpdateItem(f));
            mList.FileRemoved += f => OnUi(DoRefresh);
            mList.FileProcessed += f => OnUi(() =>
            {
                // UpdateItem returns false when the file has no row, for example a State 0 file
                // hidden by ShowNaoProc. The rebuild may now show it, and the event is raised only
                // if it has a row afterwards.
                if (!UpdateItem(f)) DoRefresh();
                int i = IndexOf(f);
                if (i >= 0) mEvents.RaiseOneFileProcessed(i, f);
            });
        }

        private void OnUi(Action a)
        {
            // BeginInvoke queues the action on the UI thread without waiting. Before the handle
            // exists, the action runs on the calling thread.
            if (IsHandleCreated && InvokeRequired) BeginInvoke(a); else a();
        }

        private QR_VbFile FileAt(int Idx)
        {
            // An Idx outside the shown rows makes the ListView indexer throw
            // ArgumentOutOfRangeException.
            return mList.GetElementByKey((string)lvwFiles.Items[Idx].Tag);
        }

        private int IndexOf(string key)
        {
            // Linear scan with ordinal string equality; -1 when no row carries the key.
            for (int i = 0; i < lvwFiles.Items.Count; i++) if ((string)lvwFiles.Items[i].Tag == key) return i;
            return -1;
        }

        /// <summary>Shows the file's name, info, date and colour; false when it is not in the list.</summary>
        private bool UpdateItem(string key)
        {
            int i = IndexOf(key);
            QR_VbFile f = mList.GetElementByKey(key);
            if (i < 0 || f == null) return false;
            ListViewItem item = lvwFiles.Items[i];
            item.SubItems[0].Text = f.FileSee;
            item.SubItems[1].Text = f.Info;
            item.SubItems[2].Text = f.DateMod;
            // A Color of 0 means the default text colour. Any other value is read as ARGB, as
            // ChangeItemColor stores it.
            item.ForeColor = f.Color == 0 ? SystemColors.WindowText : Color.FromArgb(f.Color);
            return true;
        }

        private void lvwFiles_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (mFilling) return;
            bool check = e.Item.Checked;
            // The host may change check through ref. If it does, its value is written back, and
            // mFilling stops that write from raising the event again.
            mEvents.RaiseAfterFileChecked(e.Item.Index, ref check);
            if (check != e.Item.Checked)
            {
                mFilling = true;
                e.Item.Checked = check;
                mFilling = false;
            }
        }

        /// <summary>Setting it lists the folder's files (an empty or missing folder empties the list).</summary>
        public string InitialDir
        {
            get { return mInitialDir; }
            set
            {
                // The preview and the rows are cleared before SetPath. When SetPath returns false,
                // mInitialDir and PathSelected are left as they were, but DoRefresh still lists
                // whatever mList holds.
                preview.WatchPath = "";
                lvwFiles.Items.Clear();
                mEvents.RaiseListClear();
                if (mList.SetPath(value))
                {
                    mInitialDir = value;
                    mEvents.RaisePathSelected(value);
                }
                DoRefresh();
            }
        }

        public EvFileViewer EventSource { get { return mEvents; } }
        public int FileCount { get { return lvwFiles.Items.Count; } }
        public int FileListCount { get { return mList.FileCount; } }
        /// <summary>
        /// -1 when no row is selected; with MultiSelect off there is at most one.
        /// </summary>
        public int CurrentFile { get { return lvwFiles.SelectedIndices.Count > 0 ? lvwFiles.SelectedIndices[0] : -1; } }
        public string CurrentPath { get { return mInitialDir; } }
        public string GetFileName(int Idx) { return FileAt(Idx).FileSee; }
        public string GetFileFullName(int Idx) { return FileAt(Idx).FileComp; }

        /// <summary>Selects the file, shows its pages and raises FileSelected with its full name.</summary>
        public void SelectFile(int Idx)
        {
            // An index outside the list is ignored.
            if (Idx < 0 || Idx >= lvwFiles.Items.Count) return;
            // Setting Selected raises SelectedIndexChanged, which calls back into SelectFile with
            // the row now selected and does the rest. Returning here keeps that work from being
            // done twice.
            if (!lvwFiles.Items[Idx].Selected) { lvwFiles.Items[Idx].Selected = true; return; }
            lvwFiles.Items[Idx].EnsureVisible();
            QR_VbFile f = FileAt(Idx);
            // The previewer follows the file's TempPath, where its page images are.
            preview.WatchPath = f.TempPath;
            mEvents.RaiseFileSelected(f.FileComp);
        }

        /// <summary>Size in pixels of the selected file's first page image (0 when none).</summary>
        public int CurrentWidth { get { return CurrentSize().Width; } }
        public int CurrentHeight { get { return CurrentSize().Height; } }

        private Size CurrentSize()
        {
            // Reads the first page's file from disk on each call. Disposing the image releases the
            // lock Image.FromFile holds on the file. With no selection or no pages the size is 0 x
            // 0.
            string[] pages = CurrentFile < 0 ? new string[0] : FileAt(CurrentFile).GetPageFiles();
            if (pages.Length == 0) return Size.Empty;
            using (Image img = Image.FromFile(pages[0])) return img.Size;
        }

        public EBarCodeProcessor BarCodeContents { get { return mBarCodes; } }

        /// <summary>Reads the selected file's codes into BarCodeContents (tentaOutros: every format).</summary>
        public void ProcessBarCodesInDocument(bool tentaOutros)
        {
            // With nothing selected, Process receives an empty list of pages.
            mBarCodes.Process(CurrentFile < 0 ? new string[0] : FileAt(CurrentFile).GetPageFiles(), tentaOutros);
        }

        /// <summary>Lists the files again, in path order, keeping the selection.</summary>
        public void DoRefresh()
        {
            // The selected key and each key's check state are kept before the rows are cleared, so
            // the rebuilt rows get them back by key rather than by index.
            string selected = CurrentFile >= 0 ? (string)lvwFiles.Items[CurrentFile].Tag : null;
            mFilling = true;
            Dictionary<string, bool> checkedFiles = lvwFiles.Items.Cast<ListViewItem>().ToDictionary(i => (string)i.Tag, i => i.Checked);
            lvwFiles.BeginUpdate();
            lvwFiles.Items.Clear();
            // Ordinal order compares character codes, so "B.pdf" comes before "a.pdf".
            foreach (string key in mList.GetKeys().OrderBy(k => k, StringComparer.Ordinal))
            {
                QR_VbFile f = mList.GetElementByKey(key);
                if (f == null || (!mShowNaoProc && f.State == 0)) continue;
                // The row must be added before UpdateItem, because UpdateItem finds it by scanning
                // the rows for its Tag.
                ListViewItem item = new ListViewItem(new[] { "", "", "" }) { Tag = key };
                item.Checked = checkedFiles.ContainsKey(key) && checkedFiles[key];
                lvwFiles.Items.Add(item);
                UpdateItem(key);
                // Selecting while mFilling is set skips the handler, so the preview is not
                // reloaded for a file that was already shown.
                if (key == selected) item.Selected = true;
            }
            lvwFiles.EndUpdate();
            mFilling = false;
        }

        public bool SelectNextFile()
        {
            // With no selection CurrentFile is -1, so this selects row 0 if the list has any rows.
            if (CurrentFile + 1 >= lvwFiles.Items.Count) return false;
            SelectFile(CurrentFile + 1);
            return true;
        }

        public void ChangeItemColor(int Idx, int R, int G, int B)
        {
            // ToArgb adds alpha 255, so black gives -16777216 rather than 0 and is not taken as
            // the default colour.
            FileAt(Idx).Color = Color.FromArgb(R, G, B).ToArgb();
            UpdateItem((string)lvwFiles.Items[Idx].Tag);
        }

        public void GetItemColor(int Idx, ref int R, ref int G, ref int B)
        {
            // Reads the row's shown colour, so a row with no colour of its own returns the
            // WindowText components.
            Color c = lvwFiles.Items[Idx].ForeColor;
            R = c.R; G = c.G; B = c.B;
        }

        public void SetFileTag(int Idx, string Tag) { FileAt(Idx).FileTag = Tag; }
        public string GetFileTag(int Idx) { return FileAt(Idx).FileTag; }
        public string GetFileState(int Idx) { return FileAt(Idx).State.ToString(); }
        /// <summary>
        /// The text is turned into a number by drint.
        /// </summary>
        public void SetFileState(int Idx, string State) { FileAt(Idx).State = MainMod.drint(State); }
        public string GetFileQRCodes(int Idx) { return FileAt(Idx).QRCodes; }
        public void SetFileQRCodes(int Idx, string QRCodes) { FileAt(Idx).QRCodes = QRCodes; }
        public string GetFileInfo(int Idx) { return FileAt(Idx).Info; }
        /// <summary>
        /// Only SetFileInfo redraws the row; tag, codes and state show up only after the next
        /// rebuild or file event.
        /// </summary>
        public void SetFileInfo(int Idx, string FileInfo) { FileAt(Idx).Info = FileInfo; UpdateItem((string)lvwFiles.Items[Idx].Tag); }

        public void RemoveFileFromList(int Idx)
        {
            string key = (string)lvwFiles.Items[Idx].Tag;
            // The comparison with CurrentFile must come before RemoveAt, which shifts the indices
            // of later rows.
            if (Idx == CurrentFile) preview.WatchPath = "";
            lvwFiles.Items.RemoveAt(Idx);
            mList.RemoveFileFromList(key);
        }

        public void AddItemToList(string fName) { mList.AddItemToList(fName); }
        public void DoSetFocus() { lvwFiles.Focus(); }
        public void SetFileListEnabled(bool iEnabled) { lvwFiles.Enabled = iEnabled; }
        public bool OnContextExecuting { get { return mOnContextExecuting; } }
        /// <summary>
        /// Runs without mFilling, so ItemChecked fires and the host gets AfterFileChecked.
        /// </summary>
        public void SetFileChecked(int Idx, bool check) { lvwFiles.Items[Idx].Checked = check; }
        public bool IsFileChecked(int Idx) { return lvwFiles.Items[Idx].Checked; }
        public void SetFSWEvents(bool Liga) { mList.SetFSWEvents(Liga); }

        public bool HasPendingWorkers()
        {
            // A key whose file has gone returns null and counts as not busy.
            return mList.GetKeys().Any(k => mList.GetElementByKey(k)?.IsWorkerBusy() == true);
        }

        public void CancelWorkers()
        {
            foreach (string k in mList.GetKeys()) mList.GetElementByKey(k)?.CancelWorker();
        }

        public int FileNameWidth { get { return lvwFiles.Columns[0].Width; } set { lvwFiles.Columns[0].Width = value; } }
        public int FileInfoWidth { get { return lvwFiles.Columns[1].Width; } set { lvwFiles.Columns[1].Width = value; } }
        public int FileDateWidth { get { return lvwFiles.Columns[2].Width; } set { lvwFiles.Columns[2].Width = value; } }

        /// <summary>False: files whose codes are not read yet (State 0) are left out of the list.</summary>
        public bool ShowNaoProc
        {
            get { return mShowNaoProc; }
            // Takes effect at once: the rows are rebuilt with or without State 0 files.
            set { mShowNaoProc = value; DoRefresh(); }
        }

        public int Hwnd { get { return Handle.ToInt32(); } }
        public int LvwHwnd { get { return lvwFiles.Handle.ToInt32(); } }

        public void LvwPointToScr(ref int PosX, ref int PosY)
        {
            // Converts a point from the list's client coordinates to screen coordinates, in place.
            Point p = lvwFiles.PointToScreen(new Point(PosX, PosY));
            PosX = p.X;
            PosY = p.Y;
        }

        /// <summary>Stops the watcher and the helpers and deletes the files' page folders.</summary>
        public void Terminate()
        {
            // The watcher is stopped first, so file events cannot rebuild the list while the files
            // are torn down.
            mList.SetFSWEvents(false);
            preview.WatchPath = "";
            foreach (string k in mList.GetKeys())
            {
                QR_VbFile f = mList.GetElementByKey(k);
                if (f == null) continue; // removed by the watcher since GetKeys
                f.Terminate();
                f.CancelWorker();
                f.KillTempDir();
            }
        }

        public string ActiveControlName()
        {
            // Descends through nested containers to the innermost active control. Returns "" when
            // no control is active.
            Control c = ActiveControl;
            while (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) c = ((ContainerControl)c).ActiveControl;
            return c == null ? "" : c.Name;
        }
    }
}
