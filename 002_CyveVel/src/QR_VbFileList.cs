/*
 * Keeps a dictionary of supported image and PDF files, keyed by full path, for one folder, and
 * reports changes to COM clients through four events. SetPath clears the list and adds the
 * folder's existing files. SetFSWEvents turns on a FileSystemWatcher whose handlers add, replace
 * or drop entries as files are created, renamed or deleted. Each added entry gets a GUID-named
 * folder under the temp path and starts processing through BeginProc. Items call back into
 * Que_AddElement, which puts keys on an added or processed queue; the Raise methods drain those
 * queues into FileAdded, FileProcessed, FileChanged and FileRemoved. Methods marked Synchronized
 * lock on the instance, so watcher threads, worker callbacks and callers run one at a time there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyveVel
{
    /// <summary>
    /// Exposed to COM without a generated class interface; callers use IQR_VbFileList and receive
    /// the events through IQR_VbFileListEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("DB107A36-64AE-42CC-93E8-5547F643B224")]
    [ComSourceInterfaces(typeof(IQR_VbFileListEvents))]
    [ComVisible(true)]
    public class QR_VbFileList : IQR_VbFileList
    {
        public event QRFile_AddedEvHandler FileAdded;
        public event QRFile_ProcessedEvHandler FileProcessed;

        public event QRFile_ChangedEvHandler FileChanged;
        public event QRFile_RemovedEvHandler FileRemoved;
        

        /// <summary>
        /// Created on the first SetFSWEvents call and reused after that. No synchronizing object is
        /// set, so its events arrive on pool threads.
        /// </summary>
        private FileSystemWatcher fswChange = null;

        private string mPath = "";
        /// <summary>
        /// Base folder for all items' temp folders; each item gets a GUID-named subfolder of it.
        /// </summary>
        private string mTempPath = "";
        /// <summary>
        /// Keys are paths exactly as passed to AddItemToList, untrimmed and with their case. The
        /// same file reached through differently cased paths therefore gives two entries.
        /// </summary>
        private Dictionary<string, QR_VbFile> mFileList;
        
        /// <summary>
        /// Keys waiting for FileAdded. A key is not queued twice while it is still waiting.
        /// </summary>
        private Queue<string> mFileAddedQue = null;
        /// <summary>
        /// Keys waiting for FileProcessed or FileChanged; which event is raised depends on the
        /// item's State when the key is dequeued.
        /// </summary>
        private Queue<string> mFileProcessedQue = null;

        private Queue<string> mFileRemovedQue = null;
        
        private bool mOnFileAdded = false;
        /// <summary>
        /// Guards RaiseElementChanged against a nested drain on the same thread.
        /// </summary>
        private bool mOnFileProcessed = false;

        public QR_VbFileList()
        {
            mFileList = new Dictionary<string, QR_VbFile>();
            mFileAddedQue = new Queue<string>();
            mFileProcessedQue = new Queue<string>();
            mFileRemovedQue = new Queue<string>();
            

            // GetTempPath ends with a directory separator, so plain concatenation gives a folder
            // such as <temp>\ECU_ProcessFiles.
            mTempPath = System.IO.Path.GetTempPath();
            mTempPath = string.Format("{0}ECU_ProcessFiles", mTempPath);
            if (Directory.Exists(mTempPath) == false)
            {
                Directory.CreateDirectory(mTempPath);
            }
        }

        /// <summary>
        /// Busy workers are cancelled first, which kills their processes. Each item is then marked
        /// Removed, which can raise FileProcessed or FileChanged for it while it is still listed,
        /// and only then removed. Temp folders stay on disk.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearList()
        {
            if (mFileList.Count > 0)
            {
                foreach (QR_VbFile item in mFileList.Values)
                {
                    if (item.IsWorkerBusy())
                    {
                        item.CancelWorker();
                    }
                }
                // Keys are copied to an array because entries are removed inside the loop, which
                // enumerating the dictionary itself would not allow.
                string[] keys = mFileList.Keys.ToArray<string>();
                for (int i = keys.Length - 1; i >= 0; i--) 
                {
                    mFileList[keys[i]].Removed = true;
                    mFileList.Remove(keys[i]);
                }
            }
        }

        public int FileCount
        {
            get
            {
                return mFileList.Count;
            }
        }

        /// <summary>
        /// Returns null for an unknown key rather than throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public QR_VbFile GetElementByKey(string fileName)
        {
            if (mFileList.ContainsKey(fileName))
            {
                return mFileList[fileName];
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public string[] GetKeys()
        {
            return mFileList.Keys.ToArray<string>();
        }
        /// <summary>
        /// The current list is always cleared first, even when the new path is rejected. Returns
        /// false for a null, blank or missing folder, and true otherwise, including when listing
        /// the files fails. The watcher keeps its old folder until SetFSWEvents is called again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool SetPath(string iPath)
        {
            if (iPath == null)
            {
                iPath = "";
            }
            ClearList();

            if (iPath.Trim().Length == 0)
            {
                return false;
            }
            else if (Directory.Exists(iPath) == false)
            {
                return false;
            }
            mPath = iPath;
            // Replacing the dictionary drops nothing here, since ClearList has just emptied the
            // previous one.
            mFileList = new Dictionary<string, QR_VbFile>();
              
            List<string> files = new List<string>();
            string[] pfiles;
            try
            {
                // Every file is listed and the results are sorted, so files are added in path
                // order. AddItemToList keeps those of the five extensions, in any case.
                pfiles = Directory.GetFiles(mPath);
                files.AddRange(pfiles);
                
                files.Sort();

                foreach (string fname in files)
                {
                    AddItemToList(fname);
                }

            }
            catch (Exception)
            {
                //NOT FILES FOUND 
            }
            return true;    
        }

        /// <summary>
        /// Accepts an existing file whose trimmed, lower-cased name ends in .pdf, .png, .jpg, .tiff
        /// or .bmp, so .JPG counts but .jpeg and .tif do not. A path already listed is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddItemToList(string fName)
        {
            
            string fn = fName.Trim().ToLower();
            if (File.Exists(fName) == false)
            {
                return;
            }
            else if ((fn.EndsWith(".pdf")) ||
                (fn.EndsWith(".png")) ||
                (fn.EndsWith(".jpg")) ||
                (fn.EndsWith(".tiff")) ||
                (fn.EndsWith(".bmp")))
            {
                if (!mFileList.ContainsKey(fName))
                {
                    // The one-argument constructor does not start processing, so the setters below
                    // only store values and queue nothing.
                    QR_VbFile obj = new QR_VbFile(this);
                    obj.FileComp = fName;
                    obj.FileSee = Path.GetFileName(fName);
                    obj.DateMod = File.GetLastWriteTime(fName).ToString("g");
                    obj.TempPath = Path.Combine(mTempPath, Guid.NewGuid().ToString());

                    mFileList.Add(fName, obj);
                    bool inserted = false;
                    // The enqueue is retried until it completes without throwing.
                    do
                    {
                        try
                        {
                            if (!mFileAddedQue.Contains(fName))
                            {
                                mFileAddedQue.Enqueue(fName);
                            }
                            inserted = true;
                        }
                        catch
                        {
                            //PARA A EXCEPÇÃO ATÉ SER POSIVEL LANÇAR 
                            //ISTO IRA FORÇAR QUE SE RETENTE O ACESSO À QUEUE
                        }
                    } while (inserted == false);
                    
                    // FileAdded is raised before processing begins, so a handler sees the item
                    // with State 0.
                    RaiseFileAdded();

                    // BeginProc queues the key once more on the added queue, where it waits for
                    // the next RaiseFileAdded.
                    obj.BeginProc();
                }
            }
        }

        /// <summary>
        /// Marks the item Removed, which queues a last change notification, and then drops it.
        /// Unlike the watcher's delete handler, it neither cancels the worker nor raises
        /// FileRemoved.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFileFromList(string fName)
        {
            if (mFileList.ContainsKey(fName))
            {
                mFileList[fName].Removed = true;
                mFileList.Remove(fName);
            }
        }

        /// <summary>
        /// Dequeues every key even when no FileRemoved handler is attached, so removals with no
        /// listener are lost. It takes no lock itself; fswChange_Deleted calls it while holding
        /// that handler's lock.
        /// </summary>
        public void RaiseFileDeleted()
        {
            while (mFileRemovedQue.Count > 0)
            {
                string item = mFileRemovedQue.Dequeue();
                if (FileRemoved != null)
                {
                    FileRemoved(item);
                }    
            }                                                
        }   

        /// <summary>
        /// Drains the added queue only when a FileAdded handler exists; otherwise keys stay queued
        /// for a later call. Keys no longer in the dictionary are dropped without an event, and an
        /// exception from a handler skips only that key.
        /// </summary>
        private void RaiseFileAdded()
        {
            if (mOnFileAdded)
            {
                 mOnFileAdded = true;
            }
            mOnFileAdded = true;
            if (FileAdded != null)
            { 
                while (mFileAddedQue.Count > 0)
                {
                    string item = "";
                    try
                    {
                        item = mFileAddedQue.Dequeue();
                        if (item != null)
                        {
                            if (mFileList.ContainsKey(item))
                            {
                                FileAdded(item);
                            }
                        }
                    }
                    catch
                    { 

                    }
               }                       
            }
            mOnFileAdded = false; 
        }
   

        /// <summary>
        /// changed = false targets the added queue and true the processed queue; either way the
        /// processed queue is drained afterwards. Item setters call this from whatever thread they
        /// run on and wait here for the list's lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Que_AddElement(string itemProc, bool changed)
        {
            bool inserted = false;
            do
            {
                try
                {
                    if (changed == false)
                    {
                        if (!mFileAddedQue.Contains(itemProc))
                        {
                            mFileAddedQue.Enqueue(itemProc);
                        }
                    }
                    else
                    {
                        if (!mFileProcessedQue.Contains(itemProc))
                        {
                            mFileProcessedQue.Enqueue(itemProc);
                        }
                    }
                    inserted = true;
                }
                catch
                {
                    //PARA A EXCEPÇÃO ATÉ SER POSIVEL LANÇAR 
                    //ISTO IRA FORÇAR QUE SE RETENTE O ACESSO À QUEUE
                }
            } while (inserted == false);
            RaiseElementChanged();
        }
        /// <summary>
        /// The lock is reentrant, so a handler that triggers another Que_AddElement on the same
        /// thread gets in. This guard makes that nested call only enqueue, and the outer loop still
        /// reaches the new key because it runs until the queue is empty.
        /// </summary>
        internal void RaiseElementChanged()
        {
            if (mOnFileProcessed)
            {
                return;
            }
            mOnFileProcessed = true;
            // With no FileProcessed or FileChanged handler, nothing is dequeued, and keys
            // accumulate until a handler is attached and another change arrives.
            if ((FileProcessed != null) ||
                (FileChanged != null))
            {
                while (mFileProcessedQue.Count > 0)
                {
                    string item = "";
                    try
                    {
                        item = mFileProcessedQue.Dequeue();
                        if (item != null)
                        {
                            if (mFileList.ContainsKey(item))
                            {
                                QR_VbFile vf = mFileList[item];
                                // State 1 or 2 raises FileProcessed and State 0 raises
                                // FileChanged; a key whose item has left the dictionary is
                                // dropped.
                                if (vf.State > 0)
                                {
                                    if (FileProcessed != null)
                                    {
                                        FileProcessed(vf.FileComp);
                                    }
                                }
                                else
                                {
                                    if (FileChanged != null)
                                    {
                                        FileChanged(vf.FileComp);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            mOnFileProcessed = false;
        }        
                
        /// <summary>
        /// Liga = true points the watcher at the current folder and starts it; false stops it.
        /// Errors are swallowed, so when no folder has been set, where assigning an empty Path
        /// throws, the watcher simply stays off.
        /// </summary>
        public void SetFSWEvents(bool Liga)
        {
            System.Diagnostics.Debug.Print("SetFSWEvents");
            try
            {
                if (fswChange == null)
                {
                    fswChange = new FileSystemWatcher();
                    fswChange.Created += new FileSystemEventHandler(fswChange_Created);
                    fswChange.Deleted += new FileSystemEventHandler(fswChange_Deleted);
                    fswChange.Renamed += new RenamedEventHandler(fswChange_Renamed);

                    // Events stay off until a path is assigned below, because enabling requires a
                    // valid path.
                    fswChange.EnableRaisingEvents = false;
                }
                if (Liga)
                {
                    fswChange.Path = mPath;
                    fswChange.EnableRaisingEvents = true;
                }
                else
                {
                    fswChange.EnableRaisingEvents = false;
                }
            }
            catch { }
        }
        
        /// <summary>
        /// A rename drops the old key, marking it Removed first, and then treats the new name as a
        /// new file. A rename to an unsupported extension therefore only removes the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void fswChange_Renamed(object sender, RenamedEventArgs e)
        {
           System.Diagnostics.Debug.Print("fswChange_Renamed");
            if (mFileList.ContainsKey(e.OldFullPath))
            {
                mFileList[e.OldFullPath].Removed = true;
                mFileList.Remove(e.OldFullPath);
            }

            AddItemToList(e.FullPath);
        }

        /// <summary>
        /// The order of steps matters. The item is marked Removed while still listed so its last
        /// change is reported, its key is queued for FileRemoved, and its worker and process are
        /// stopped. Only then is it removed and the queue drained. CancelWorker can wait about 10
        /// seconds while this lock is held, and all exceptions are swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void fswChange_Deleted(object sender, FileSystemEventArgs e)
        {     
            try
            {
                System.Diagnostics.Debug.Print("fswChange_Deleted");
                if (mFileList.ContainsKey(e.FullPath))
                {
                    mFileList[e.FullPath].Removed = true;
                    
                    bool inserted = false;
                    do
                    {
                        try
                        {
                            if (!mFileRemovedQue.Contains(e.FullPath))
                            {
                                mFileRemovedQue.Enqueue(e.FullPath);
                            }
                            inserted = true;
                        }
                        catch
                        {
                            //PARA A EXCEPÇÃO ATÉ SER POSIVEL LANÇAR 
                            //ISTO IRA FORÇAR QUE SE RETENTE O ACESSO À QUEUE
                        }
                    } while (inserted == false);

                    if (mFileList[e.FullPath].IsWorkerBusy())
                    {
                        mFileList[e.FullPath].CancelWorker();
                    }

                    mFileList.Remove(e.FullPath);
                }
                RaiseFileDeleted();
            }
            catch
            { }
        }


        /// <summary>
        /// Takes no lock itself. It prefilters by extension and existence, and AddItemToList, which
        /// does take the lock, repeats both checks.
        /// </summary>
        private void fswChange_Created(object sender, FileSystemEventArgs e)
        {
            System.Diagnostics.Debug.Print("fswChange_Created");
            string fn = e.FullPath.Trim().ToLower();
            bool okExt = false;
            if (fn.EndsWith(".pdf"))
            {
                okExt = true;
            }
            else if (fn.EndsWith(".pdf"))
            {
                okExt = true;
            }
            else if (fn.EndsWith(".png"))
            {
                okExt = true;
            }
            else if (fn.EndsWith(".jpg"))
            {
                okExt = true;
            }
            else if (fn.EndsWith(".tiff"))
            {
                okExt = true;
            }
            else if (fn.EndsWith(".bmp"))
            {
                okExt = true;
            }
            // A file that is created and then removed before the event is handled is skipped here.
            if (!File.Exists(e.FullPath))
            {
                okExt = false;
            }
            if (okExt)
            {
                AddItemToList(e.FullPath);
            }
        }


        /// <summary>
        /// Shows a modal folder picker starting at SelectedPath. Only when the user confirms with
        /// OK is SelectedPath replaced and true returned; otherwise SelectedPath stays as passed
        /// and false is returned.
        /// </summary>
        public bool BrowseForFolder(ref string SelectedPath, bool ShowNewFolderButtton)
        {
            bool ret = false;
            
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.ShowNewFolderButton = ShowNewFolderButtton;
            dialog.Description = "Indique o caminho para procura de ficheiros:";
            dialog.SelectedPath = SelectedPath;
            
            DialogResult dr = dialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                SelectedPath = dialog.SelectedPath;
                ret = true;
            }
            dialog.Dispose();
            
            return ret;
        }

    }
}
