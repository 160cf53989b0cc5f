/*
 * Shows the page images found in a watched folder one at a time, with paging, zoom and
 * drag-to-pan. Setting WatchPath runs SetFile, which waits for the folder, reads its "pag*.*"
 * files through setList and points the file watcher at it; the watcher's Created and Deleted
 * events rerun setList so the list follows the folder. LoadPreview rebuilds the PictureBox, and
 * SetImage loads the file at mActiveImgIndex, clamping the index and enabling the page buttons.
 * DoZoom sizes the box from mImg100 and mZoomFactor. Ctrl and Shift flags, set by key events, turn
 * the mouse wheel into zoom and mouse clicks into page turns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Permissions;
using System.Threading;

namespace CyveVel
{
    public partial class FilePreviewer : UserControl
    {
        private IContainer components = null;
        /// <summary>
        /// Full paths of the folder's page files, sorted; null until setList first runs, and after
        /// that emptied and refilled rather than replaced.
        /// </summary>
        private List<string> mImageList = null;
        /// <summary>
        /// Zero-based index into mImageList of the page on display; SetImage clamps it, and the
        /// page box shows it plus one.
        /// </summary>
        private int mActiveImgIndex = 0;
        /// <summary>
        /// Built anew by each LoadPreview and added to panPic; null before the first load and after
        /// Clear.
        /// </summary>
        private PictureBox picPreview = null;
        /// <summary>
        /// Multiplier on the fit-to-width size: 1 fits the control width, each zoom step adds or
        /// removes 0.1, and the lowest value is 0.1.
        /// </summary>
        private double mZoomFactor = 1d;
        /// <summary>
        /// Box width divided by image width at fit size, with 0 meaning not yet known; DoZoom fills
        /// it on first use after LoadPreview resets it.
        /// </summary>
        private double mImg100 = 0d;
        /// <summary>
        /// Set while Ctrl or Shift is held and cleared on any key release or when the mouse leaves;
        /// they gate wheel zoom, Shift-click paging and dragging.
        /// </summary>
        private bool mCtrlKey = false;
        private bool mShiftKey = false;
        /// <summary>
        /// Built once from the Zoom resource on the first Ctrl press and reused after that.
        /// </summary>
        private Cursor mZoomCursor = null;
        /// <summary>
        /// Watched folder; the empty string means none, and SetFile sets it back to empty when the
        /// folder does not appear.
        /// </summary>
        private String mWatchPath = "";
        /// <summary>
        /// Mouse position inside the box at the last move with no button down, used as the grab
        /// point while dragging.
        /// </summary>
        private Point firstPoint;

        public FilePreviewer()
        {
            // Creates the designer controls before handlers are attached to the control itself.
            InitializeComponent();
            // ligações dos eventos dos botões
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(FilePreviewer_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(FilePreviewer_KeyUp);
            this.MouseLeave += new System.EventHandler(FilePreviewer_MouseLeave);
            this.Resize += new System.EventHandler(FilePreviewer_Resize);
        }

        void FilePreviewer_MouseHover(object sender, EventArgs e)
        {
        }

        void FilePreviewer_Resize(object sender, EventArgs e)
        {
            // Keeps txtFocus below the visible area on every resize; it stays off-screen but still
            // carries the KeyDown and KeyUp handlers wired in the designer.
            txtFocus.Top = this.Height + 100;
        }

        private void FilePreviewer_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release, not only Ctrl or Shift, clears both modifier flags and restores the
            // default cursor.
            mCtrlKey = false;
            mShiftKey = false;
            if (this.Cursor != Cursors.Default)
            {
                this.Cursor = Cursors.Default;
            }
        }

        void FilePreviewer_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the control also clears the flags, so a key released elsewhere does not
            // leave zoom or paging mode switched on.
            mCtrlKey = false;
            mShiftKey = false;
            if (this.Cursor != Cursors.Default)
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void FilePreviewer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey)
            {
                mCtrlKey = true;
                // The Cursor is built from the Zoom resource on the first Ctrl KeyDown and kept,
                // as auto-repeat fires KeyDown many times while the key is held.
                if (mZoomCursor == null) mZoomCursor = new Cursor(new MemoryStream(Properties.Resources.Zoom));
                this.Cursor = mZoomCursor;
            }
            else if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey)
            {
                // Shift paging is only switched on when there is a page to move to; SetImage
                // enables these buttons only when the list holds more than one page.
                if (butPrevPage.Enabled || butNextPage.Enabled)
                {
                    mShiftKey = true;
                    this.Cursor = Cursors.NoMoveHoriz;
                }
            }
        }

        public String WatchPath
        {
            get
            {
                return mWatchPath;
            }
            set
            {
                // Setting the path reloads everything through SetFile, even when the value is
                // unchanged.
                mWatchPath = value;
                SetFile();
            }
        }

        public void LoadPreview()
        {
            // The old box and its image are disposed and removed before a new box with the mouse
            // handlers is placed at the top-left of panPic.
            if (picPreview != null)
            {
                if (picPreview.Image != null) picPreview.Image.Dispose();
                picPreview.Dispose();
                panPic.Controls.Remove(picPreview);
                GC.Collect();
            }
            picPreview = new PictureBox();
            picPreview.BorderStyle = BorderStyle.FixedSingle;
            picPreview.MouseMove += new MouseEventHandler(picPreview_MouseMove);
            picPreview.MouseWheel += new MouseEventHandler(picPreview_MouseWheel);
            picPreview.MouseHover += new EventHandler(FilePreviewer_MouseHover);
            picPreview.MouseDown += new MouseEventHandler(picPreview_MouseDown);
            picPreview.Click += new EventHandler(picPreview_Click);
            panPic.Controls.Add(picPreview);

            picPreview.Left = 0;
            picPreview.Top = 0;

            try
            {
                double imgProp = 1;
                picPreview.SizeMode = PictureBoxSizeMode.Zoom;
                // The box starts as wide as the control and, with imgProp at 1, square; SizeMode
                // Zoom fits the image inside it.
                picPreview.Width = this.Width;// image width
                picPreview.Left = 0;
                picPreview.Height = (int)(picPreview.Width * imgProp);//keep image ratio

                // Resetting the ratio makes DoZoom, reached through SetImage(true), measure the
                // fit ratio against this new box and the new image.
                mImg100 = 0;
                SetImage(true);
            }
            catch (Exception)
            {
                ;
            }
        }

        void picPreview_Click(object sender, EventArgs e)
        {
            //might be needed for mouse wheel
            this.Focus();
        }

        void picPreview_MouseDown(object sender, MouseEventArgs e)
        {
            // Left click goes back a page and right click goes forward, through the same handlers
            // as the buttons.
            if (mShiftKey)
            {//This code will move through images by navigating with mouse: Shift + right or left positions.
                if (e.Button == MouseButtons.Left)
                {//Go left
                    butPrevPage_Click(null, null);
                }
                else if (e.Button == MouseButtons.Right)
                {//Go right
                    butNextPage_Click(null, null);
                }
            }
        }

        /// <summary>
        /// mImageList must not be null when this runs. An empty list leaves the index at 0 and the
        /// box without an image.
        /// </summary>
        private void SetImage(bool ApplyZoom)
        {
            //Clamp the active image index to the image bounds
            if (mActiveImgIndex >= mImageList.Count)
                mActiveImgIndex = mImageList.Count - 1;
            if (mActiveImgIndex < 0)
                mActiveImgIndex = 0;

            //Check if there are previous / next images in the list and disable the buttons accordingly
            butPrevPage.Enabled = (mActiveImgIndex == 0 ? false : true);
            butNextPage.Enabled = (mActiveImgIndex < mImageList.Count - 1);
            butFirstPage.Enabled = butPrevPage.Enabled;
            butLastPage.Enabled = butNextPage.Enabled;

            // The old image is disposed and taken out of the box before the new Bitmap is created,
            // so the file is never held by two Bitmaps at once.
            if (picPreview.Image != null) picPreview.Image.Dispose();
            picPreview.Image = null;
            int tentativas = 0;
            // A page file may still be being written when the watcher fires. The loop retries up
            // to 6 times, 250 ms apart, re-reading the folder each time, and gives up after about
            // 1.5 s, leaving the box without an image.
            while (mImageList.Count > 0)
            {
                try
                {
                    picPreview.Image = new Bitmap(mImageList[mActiveImgIndex]);
                    break;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(250);
                    Application.DoEvents();
                    setList(false);

                    tentativas = tentativas + 1;
                    if (tentativas > 5) break;
                }
            }

            // Only LoadPreview asks for the zoom to be reapplied; page turns keep the box's
            // current size.
            if (ApplyZoom)
            { // Re-apply last zoom
                DoZoom(mZoomFactor);
            }
        }

        private void butNextPage_Click(object sender, EventArgs e)
        {
            // The index may pass the last page here; SetImage clamps it before the text is set, so
            // on the last of 3 pages the index goes from 2 to 3, is clamped back to 2, and the box
            // shows 3.
            mActiveImgIndex += 1;
            SetImage(false);
            txtCurrentPage.Text = Convert.ToString(mActiveImgIndex + 1);
        }

        private void butPrevPage_Click(object sender, EventArgs e)
        {
            // Going back from the first page gives -1, which SetImage clamps to 0.
            mActiveImgIndex -= 1;
            SetImage(false);
            txtCurrentPage.Text = Convert.ToString(mActiveImgIndex + 1);
        }

        void picPreview_MouseWheel(object sender, MouseEventArgs e)
        {
            // Only while Ctrl is held: a positive wheel delta zooms in one step, a negative one
            // zooms out, and a zero delta does nothing.
            if (mCtrlKey)
            {
                int delta = e.Delta;
                if (delta > 0)
                {
                    butZoomMais_Click(null, null);
                }
                else if(delta<0)
                {
                    butZoomMenos_Click(null, null);
                }
            }
        }

        void picPreview_MouseMove(object sender, MouseEventArgs e)
        {
            // With the left button down and no modifier held, the box moves by the mouse's offset
            // from the grab point; e.Location is measured inside the moving box, so the grab point
            // stays under the cursor.
            if (e.Button==MouseButtons.Left && !mShiftKey  && !mCtrlKey)
            {
                this.Cursor = Cursors.SizeAll;

                int deltaX = e.Location.X - firstPoint.X;
                int deltaY = e.Location.Y - firstPoint.Y;

                Point newTopLeft = new Point(picPreview.Left+deltaX, picPreview.Top+deltaY);

                // A box narrower than the panel is kept fully inside it, and a wider one must keep
                // the panel covered: for a 413-wide panel and a 600-wide box, X stays between -187
                // and 0.
                if (picPreview.Width < panPic.Width)
                {
                    if (newTopLeft.X + picPreview.Width > panPic.Width)
                    {
                        newTopLeft.X = panPic.Width - picPreview.Width;
                    }
                    if (newTopLeft.X < 0)
                    {
                        newTopLeft.X = 0;
                    }
                }
                else
                {
                    if (newTopLeft.X > 0)
                    {
                        newTopLeft.X = 0;
                    }
                    else if (newTopLeft.X + picPreview.Width < panPic.Width)
                    {
                        newTopLeft.X = panPic.Width - picPreview.Width;
                    }
                }

                // The same rule applied on the vertical axis.
                if (picPreview.Height < panPic.Height)
                {
                    if (newTopLeft.Y + picPreview.Height > panPic.Height)
                    {
                        newTopLeft.Y = panPic.Height - picPreview.Height;
                    }
                    if (newTopLeft.Y < 0)
                    {
                        newTopLeft.Y = 0;
                    }
                }
                else
                {
                    if (newTopLeft.Y > 0)
                    {
                        newTopLeft.Y = 0;
                    }
                    else if (newTopLeft.Y + picPreview.Height < panPic.Height)
                    {
                        newTopLeft.Y = panPic.Height - picPreview.Height;
                    }
                }

                picPreview.Location = newTopLeft;
            }
            else if (e.Button == MouseButtons.None)
            {
                //Quando o utilizador estiver a pressionar o ctrl, não muda o cursor
                if (!mCtrlKey)
                {
                    if (this.Cursor != Cursors.Default)
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
                // Recorded only with no button down, so during a drag it holds the point where the
                // drag began.
                firstPoint = e.Location;
            }
        }

        private void butZoomMenos_Click(object sender, EventArgs e)
        {
            mZoomFactor -= 0.1;
            // Each step removes 0.1 and any result under 0.2 becomes 0.1, so from 0.2 the factor
            // drops to 0.1 and then stays there.
            if (mZoomFactor < 0.2) mZoomFactor = 0.1;
            DoZoom(mZoomFactor);
        }

        private void butZoomMais_Click(object sender, EventArgs e)
        {
            // Zooming in has no upper bound.
            mZoomFactor += 0.1;
            DoZoom(mZoomFactor);
        }

        private void butZoomOut_Click(object sender, EventArgs e)
        {
            if (picPreview == null) return;
            // Returns to the fit size and moves the box back to the panel's top-left corner.
            mZoomFactor = 1d;
            DoZoom(mZoomFactor);
            picPreview.Left = 0;
            picPreview.Top = 0;
        }

        private void DoZoom(double ZoomFactor)
        {
            // Nothing happens without a box or an image. The box is sized as the image times
            // mImg100 times the zoom factor: with a 413-wide box and an 826 by 1169 image, mImg100
            // is 0.5 and the fit size is 413 by 584.5, so at a factor of 1.2 the box becomes 495
            // by 701, truncated to whole pixels.
            if (picPreview == null) return;
            if (picPreview.Image==null)
                return;

            if (mImg100 == 0d)
                mImg100 = (double)picPreview.Width / picPreview.Image.Width;
            double W100 = picPreview.Image.Width * mImg100;
            double H100 = picPreview.Image.Height * mImg100;
            picPreview.Width = (int)(W100 * mZoomFactor);
            picPreview.Height = (int)(H100 * mZoomFactor);
            
            picPreview.Refresh();
        }

        public List<String> ImageList
        {
            // Returns the list field itself, so callers see the control's current paths.
            get { return mImageList; }
        }

        public void Clear()
        {
            // Empties the list, removes the box, sets both page boxes to 0 and turns every page
            // button off; with picPreview null, the zoom handlers return early.
            if (mImageList != null) mImageList.Clear();
            if (picPreview != null)
            {
                if (picPreview.Image != null) picPreview.Image.Dispose();
                picPreview.Dispose();
                panPic.Controls.Remove(picPreview);
                GC.Collect();
                picPreview = null;
            }
            txtPageCount.Text = "0";
            txtCurrentPage.Text = "0";
            butFirstPage.Enabled = false;
            butPrevPage.Enabled = false;
            butNextPage.Enabled = false;
            butLastPage.Enabled = false;
        }

        private void SetFile()
        {
            // The parent shows a wait cursor for the whole load and gets the default cursor back
            // on each branch below.
            if (this.Parent != null) this.Parent.Cursor = Cursors.WaitCursor;

            if (mWatchPath.Trim().Length > 0)
            {
                // A folder that does not exist yet is polled every 250 ms for up to about 5 s,
                // pumping messages meanwhile; if it still has not appeared, the path is cleared.
                if (!Directory.Exists(mWatchPath))
                {
                    Cursor = Cursors.WaitCursor;
                    DateTime inicio = DateTime.Now;
                    while (!Directory.Exists(mWatchPath))
                    {
                        Application.DoEvents();
                        Thread.Sleep(250);
                        if ((DateTime.Now - inicio).TotalSeconds > 5)
                        {
                            if (!Directory.Exists(mWatchPath)) mWatchPath = "";
                            break;
                        }
                    }
                }
            }
            if (Cursor != Cursors.Default) Cursor = Cursors.Default;

            if (!Directory.Exists(mWatchPath)) mWatchPath = "";

            if (mWatchPath == "")
            {
                if (this.Parent != null) this.Parent.Cursor = Cursors.Default;
                // An empty path stops the watcher and leaves the control in the state Clear sets.
                fswTempDir.EnableRaisingEvents = false;
                if (mImageList != null) mImageList.Clear();
                if (picPreview != null)
                {
                    if (picPreview.Image != null) picPreview.Image.Dispose();
                    picPreview.Dispose();
                    panPic.Controls.Remove(picPreview);
                    GC.Collect();
                }
                Clear();
            }
            else
            {
                if (!Directory.Exists(mWatchPath))
                {
                    DateTime inicio = DateTime.Now;
                    for(int ii = 0; ii < 10; ii++)
                        while ((DateTime.Now - inicio).TotalMilliseconds < 500)
                        {
                            Application.DoEvents();
                            if (Directory.Exists(mWatchPath)) break;
                        }
                }
                if (Directory.Exists(mWatchPath))
                {
                    // The list is read before the watcher is pointed at the folder and switched
                    // on.
                    setList(true);
                    fswTempDir.Path = mWatchPath;
                    fswTempDir.EnableRaisingEvents = true;
                };
                if (picPreview != null)
                {
                    if (picPreview.Image != null) picPreview.Image.Dispose();
                    picPreview.Dispose();
                    panPic.Controls.Remove(picPreview);
                    GC.Collect();
                }
                // Each newly set folder starts at its first page.
                mActiveImgIndex = 0;
                txtCurrentPage.Text = "1";
                if (mImageList != null)
                    txtPageCount.Text = Convert.ToString(mImageList.Count);
                else
                    txtPageCount.Text = "";

                if (this.Parent != null) this.Parent.Cursor = Cursors.Default;
                // The preview is built last, after the page count is shown.
                LoadPreview();
            }
        }

        void txt_Enter(object sender, EventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        void txtCurrentPage_Validated(object sender, EventArgs e)
        {
            // A number above the page count becomes the last page, so with 5 pages typing 9 shows
            // page 5; text that is not a number is put back to the current page. The index is the
            // page minus one, and SetImage clamps anything below 0.
            int Pag = 0;
            try
            {
                Pag = int.Parse(txtCurrentPage.Text);
                if (Pag >= mImageList.Count)
                {
                    Pag = mImageList.Count;
                    txtCurrentPage.Text = Convert.ToString(Pag);
                }
                if (Pag < 0)
                {
                    Pag = 0;
                    txtCurrentPage.Text = Convert.ToString(1);
                }
                mActiveImgIndex = Pag - 1;
                SetImage(false);
            }
            catch
            {
                txtCurrentPage.Text = Convert.ToString(mActiveImgIndex + 1);
            }
        }

        void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
        {
            // Return and Escape both apply the typed page and reselect the text; every key release
            // here also clears the Ctrl flag and resets the cursor.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape)
            {
                txtCurrentPage_Validated(null, null);
                txtCurrentPage.SelectAll();
            }
            mCtrlKey = false;
            if (this.Cursor != Cursors.Default)
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void butFirstPage_Click(object sender, EventArgs e)
        {
            mActiveImgIndex = 0;
            SetImage(false);
            txtCurrentPage.Text = Convert.ToString(mActiveImgIndex+1);
        }

        private void butLastPage_Click(object sender, EventArgs e)
        {
            // With an empty list this gives -1, which SetImage clamps to 0.
            mActiveImgIndex = mImageList.Count-1;
            SetImage(false);
            txtCurrentPage.Text = Convert.ToString(mActiveImgIndex+1);
        }

        void fswTempDir_Created(object sender, FileSystemEventArgs e)
        {
            // The designer sets the watcher's SynchronizingObject to this control, so this handler
            // runs on the UI thread and can touch the controls.
            setList(true);
        }

        void setList(bool bLoadPreview)
        {
            // Only names starting with "pag" are taken, and the full paths are sorted as strings,
            // so pag10 comes before pag2. A missing folder leaves the list empty and the page
            // boxes as they were.
            if (mImageList != null)
            {
                mImageList.Clear();
            }
            else
            {
                mImageList = new List<String>();
            }
            if (Directory.Exists(mWatchPath))
            {
                string[] fileEntries = Directory.GetFiles(mWatchPath, "pag*.*");
                mImageList.AddRange(fileEntries);
                mImageList.Sort();
                txtPageCount.Text = mImageList.Count.ToString();
                // SetImage's retry loop passes false, since it must not rebuild the box it is
                // filling.
                if (bLoadPreview)
                    LoadPreview();
                // The page box shows the page on display, which SetImage keeps within the list.
                txtCurrentPage.Text = Convert.ToString(mActiveImgIndex + 1);
            }
            else
            {

            }
        }

        void fswTempDir_Deleted(object sender, FileSystemEventArgs e)
        {
            // A deleted page also rereads the list and rebuilds the preview, and SetImage pulls
            // the index back if the list has become shorter.
            setList(true);
        }
    }
}
