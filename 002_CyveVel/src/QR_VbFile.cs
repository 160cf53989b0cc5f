/*
 * Wraps one scanned document for the list that owns it. BeginProc encodes the document path and
 * its private temp folder as Base64 and launches CyveVelProcessDocs.exe from this assembly's
 * folder. A BackgroundWorker then polls until that process exits and reads barcoderesult.txt from
 * the temp folder. The codes found are joined into QRCodes, and State becomes 1 when any were
 * found or 2 when none were. Once BeginProc has run, setting any notifying property calls the
 * owner's Que_AddElement with the FileComp key; before that, setters only store. Terminate,
 * CancelWorker and KillTempDir let callers stop the work and discard the temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

using System.Runtime.InteropServices;

namespace CyveVel
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so callers go through IQR_VbFile, and
    /// events are sourced from IQR_VbFile_Events.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9499CB13-1BBD-4B92-9588-B120A256E528")]
    [ComSourceInterfaces(typeof(IQR_VbFile_Events))]
    [ComVisible(true)]
    public class QR_VbFile : IQR_VbFile
    {  
        private string mFileSee = "";
        private string mInfo = "";
        private string mDateMod = "";
        private string mFileComp = "";
        private string mFileTag = "";
        private string mQRCodes = "";    
        /// <summary>
        /// Is 0 until processed. RunWorkerCompleted sets 1 when at least one code line was read and
        /// 2 when none were; the list raises FileProcessed for any value above 0.
        /// </summary>
        private int mState = 0;                    
        private string mTempPath = "";
        /// <summary>
        /// Stays false until BeginProc has started the process and the worker, so the list can fill
        /// in a new item's properties without queuing any change.
        /// </summary>
        private bool mBeginProc = false;
        /// <summary>
        /// Cleared by RunWorkerCompleted while it sets QRCodes and State, so those two assignments
        /// produce one notification instead of two.
        /// </summary>
        private bool mAllowElementChanged = true;
        /// <summary>
        /// Set by Terminate. The worker loop, the completion handler and CancelWorker check it and
        /// stop at once without reporting.
        /// </summary>
        private bool mTerminate = false;
        private int mColor = 0;
        private bool mRemoved = false;

        /// <summary>
        /// Owner whose queues receive notifications. It is null with the parameterless constructor,
        /// yet BeginProc and notifying setters after it dereference it.
        /// </summary>
        private QR_VbFileList mBaseObject;
        private BackgroundWorker mBackProcess;
               

        /// <summary>
        /// External process started by BeginProc; both CancelWorker and the worker try to end it.
        /// </summary>
        private Process mproc;

        /// <summary>
        /// Plain stored value; unlike the other properties, setting it never notifies the owner.
        /// </summary>
        public int Color
        {
            get
            {
                return mColor;
            }
            set
            {
                mColor = value;
            }
        }

        /// <summary>
        /// Only raises the flag and does not end the process itself, so CancelWorker is still
        /// needed to stop it.
        /// </summary>
        public void Terminate()
        {
            mTerminate = true;
        }

        /// <summary>
        /// Returns the temp folder's pag*.png files in sorted text order, or an empty array when
        /// the folder does not exist. Because sorting is by text, pag10.png comes before pag2.png.
        /// </summary>
        public string[] GetPageFiles()
        {
            string[] files = new string[] { };
            List<string> lstFiles = new List<string>();
            if (Directory.Exists(mTempPath))
            {
                files = Directory.GetFiles(mTempPath, "pag*.png");
                lstFiles.AddRange(files);
                lstFiles.Sort();
            }
            return lstFiles.ToArray();
        }
       
        public string FileSee 
        {
            get
            {
                return mFileSee;
            }
            set
            {
                // This is the pattern of every notifying setter: the value is stored before the
                // key is queued, so the owner reads the new value when it handles the
                // notification.
                mFileSee = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        public string Info 
        {
            get
            {
                return mInfo;
            }
            set
            {
                mInfo = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        public string DateMod 
        {
            get
            {
                return mDateMod;
            }
            set
            {
                mDateMod = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        
        /// <summary>
        /// Full path used as the key in the owner's dictionary and passed with every notification.
        /// If it is changed after BeginProc, the queued key may not be in the owner's dictionary,
        /// and the owner skips such keys.
        /// </summary>
        public string FileComp 
        {
            get
            {
                return mFileComp;
            }
            set
            {
                mFileComp = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        public string FileTag 
        {
            get
            {
                return mFileTag;
            }
            set
            {
                mFileTag = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        public string QRCodes 
        {
            get
            {
                return mQRCodes;
            }
            set
            {
                mQRCodes = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }

        public int State 
        {
            get
            {
                return mState;
            }
            set
            {
                mState = value;
                if (mBeginProc && mAllowElementChanged) 
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }

        public string TempPath 
        {
            get
            {
                return mTempPath;
            }
            set
            {
                mTempPath = value;
                if (mBeginProc && mAllowElementChanged)
                {                        
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }

        /// <summary>
        /// Removes the temp folder with everything in it. Any exception is swallowed, which can
        /// leave part of the folder behind.
        /// </summary>
        public void KillTempDir()
        {
            try
            {
                if (Directory.Exists(mTempPath))
                {
                    Directory.Delete(mTempPath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the worker to cancel, which its polling loop notices within about 250 ms. Then, if
        /// the process is still running, it repeatedly closes and kills it.
        /// </summary>
        public void CancelWorker()
        {
            if (mBackProcess != null)
            {
                try
                {
                    mBackProcess.CancelAsync();
                }
                catch
                { }
            }
            if (mproc == null)
            {
                return;
            }
            else if (mproc.HasExited)
            {
                return;
            }
            try
            {
                // Kill is retried until the process reports exit, for at most about 10 seconds, or
                // until Terminate has been called. All errors are ignored.
                DateTime td = DateTime.Now;
                while (!mproc.HasExited)
                {
                    mproc.Refresh();
                    mproc.CloseMainWindow();

                    try
                    {
                        mproc.Kill();
                    }
                    catch
                    {
                    }
                    if (mTerminate)
                    {
                        return;
                    }
                    TimeSpan ts = DateTime.Now - td; 
                    if (ts.TotalSeconds > 10)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false before BeginProc has created the worker.
        /// </summary>
        public bool IsWorkerBusy()
        {
            if (mBackProcess != null)
            {
                return mBackProcess.IsBusy;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Leaves the owner null.
        /// </summary>
        public QR_VbFile()
        {
        }

        public QR_VbFile(QR_VbFileList iBaseObject)
        {
            mBaseObject = iBaseObject;
        }


        /// <summary>
        /// Fills all fields directly, bypassing the setters, and starts processing at once. The
        /// list's AddItemToList uses the one-argument form instead and calls BeginProc itself.
        /// </summary>
        public QR_VbFile(QR_VbFileList iBaseObject, string iFileSee,
            string iInfo, string iDateMod,
            string iFileComp, string iFileTag,
            string iQRCodes, int iState, string iTempPath)
        {
            mBaseObject = iBaseObject;
            mFileSee = iFileSee;
            mInfo = iInfo;
            mDateMod = iDateMod;
            mFileComp = iFileComp;
            mFileTag = iFileTag;
            mQRCodes = iQRCodes;
            mState = iState;
            mTempPath = iTempPath;
            BeginProc();
        }

        /// <summary>
        /// Set by the owner just before it drops this item. After BeginProc, it queues one more
        /// notification while the key is still in the owner's dictionary.
        /// </summary>
        public bool Removed
        {
            get
            {
                return mRemoved;
            }
            set
            {
                mRemoved = value;
                if (mBeginProc && mAllowElementChanged)
                {
                    mBaseObject.Que_AddElement(FileComp, true);
                }
            }
        }
        /// <summary>
        /// Must run once, after FileComp and TempPath are set, since both go into the process
        /// argument and into the worker's arguments.
        /// </summary>
        internal void BeginProc()
        {
            // The argument is FileComp, then the separator <|>, then the temp path, as UTF-8 bytes
            // in Base64, so spaces and quotes in paths cannot split the command line. For example,
            // C:\a.pdf with temp folder T becomes the Base64 of "C:\a.pdf<|>T".
            StringBuilder sb = new StringBuilder();
            sb.Append(FileComp);
            sb.Append("<|>");
            sb.Append(mTempPath);
            
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            string to64 = Convert.ToBase64String(bytes);

            
            // The executable is looked for next to this assembly. CodeBase is a file URI, so its
            // path part is unescaped (%20 back to a space, for example) before the folder is
            // taken.
            string strAssemblyFile = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(strAssemblyFile);
            string strPath = Uri.UnescapeDataString(uri.Path);

            string strFolder = Path.GetDirectoryName(strPath);
            strFolder = Path.Combine(strFolder, "CyveVelProcessDocs.exe");
                        
            ProcessStartInfo pi = new ProcessStartInfo(strFolder, to64);
            pi.CreateNoWindow = true;
            pi.UseShellExecute = true;
            // Process.Start throws if the executable cannot be started; that exception leaves this
            // method before the worker is created.
            mproc = Process.Start(pi);
            
            mBackProcess = new BackgroundWorker();
            mBackProcess.DoWork += new DoWorkEventHandler(mBackProcess_DoWork);
            mBackProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mBackProcess_RunWorkerCompleted);
            // Cancellation support must be on, because CancelWorker calls CancelAsync, which
            // throws without it.
            mBackProcess.WorkerSupportsCancellation = true;
            bgArgs arg = new bgArgs();
            arg.path = mTempPath;
            arg.proc = mproc;
            arg.key = mFileComp;
            mBackProcess.RunWorkerAsync(arg);
            // Set only once the worker is running. The key then goes on the owner's added queue
            // (changed = false), which only the owner's RaiseFileAdded drains.
            mBeginProc = true;
            mBaseObject.Que_AddElement(FileComp, false);
        }


        /// <summary>
        /// Runs on a pool thread and waits for the process to exit, checking every 250 ms for a
        /// cancel request or Terminate. On cancel it kills the process and still reads whatever
        /// results exist; on Terminate it returns with no result.
        /// </summary>
        private void mBackProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            
            bgArgs args = (bgArgs)e.Argument;
            string path = args.path;
            string fName = Path.Combine(path, "barcoderesult.txt");
            
            while (!args.proc.HasExited)
            {
                
                if ((mBackProcess.CancellationPending) || (e.Cancel))
                {
                    try
                    {
                        args.proc.CloseMainWindow();
                        args.proc.Kill();
                    }
                    catch
                    {
                    }          
                    break;
                }
                if (mTerminate)
                {
                    return;
                }
                System.Threading.Thread.Sleep(250);
            }
            
            
            // Reading is tried up to four times. Each failure adds one to retryCount and waits a
            // second; the fourth failure (count 4, above 3) gives up with whatever was collected.
            int retryCount = 0;
            
            
            CodeProcessCompleted done = new CodeProcessCompleted();
            done.index = args.index;
            do
            {
                try
                {
                    done.FileName = path;
                    // A missing result file yields no codes, so the item ends with State 2.
                    string[] lines = new string[] { "" };
                    if (File.Exists(fName))
                    {
                        lines = File.ReadAllLines(fName);
                    }
                    
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i].Trim().Length > 0)
                        {
                            // Each non-blank line is kept as written and followed by the
                            // [NEW_BAR_CODE] marker, so lines A and B give
                            // A[NEW_BAR_CODE]B[NEW_BAR_CODE].
                            done.QRCodes.AppendFormat("{0}[NEW_BAR_CODE]", lines[i]);
                        }
                    }
                    
                    break;
                }
                catch
                {
                    retryCount++;
                    
                    
                    if (retryCount > 3)
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    //just catch if the file is locked by another process
                }
            } while (true);
            
            e.Result = done;
        }


        /// <summary>
        /// Runs on the synchronization context that was current when RunWorkerAsync was called, or
        /// on a pool thread if there was none.
        /// </summary>
        private void mBackProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (mTerminate)
            {
                return;
            }
            // Notifications are held off during the two assignments, and one is queued at the end.
            // It goes on the processed queue, and since State is now 1 or 2, the owner raises
            // FileProcessed.
            mAllowElementChanged = false;
            CodeProcessCompleted done = (CodeProcessCompleted)e.Result;
            QRCodes = done.QRCodes.ToString();
            if (done.QRCodes.Length > 0)
            {
                State = 1;
            }
            else
            {
                State = 2;
            }
            mAllowElementChanged = true;
            mBaseObject.Que_AddElement(FileComp, true);
        }
    }
}
