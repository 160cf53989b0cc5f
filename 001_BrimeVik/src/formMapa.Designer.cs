namespace BrimeVik
{
    partial class formMapa
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.labelZoom = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelLat = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelLng = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.gMap = new GMap.NET.WindowsForms.GMapControl();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelZoom,
            this.labelLat,
            this.labelLng,
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 476);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(869, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // labelZoom
            // 
            this.labelZoom.AutoSize = false;
            this.labelZoom.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.labelZoom.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.labelZoom.Name = "labelZoom";
            this.labelZoom.Size = new System.Drawing.Size(109, 17);
            // 
            // labelLat
            // 
            this.labelLat.AutoSize = false;
            this.labelLat.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.labelLat.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.labelLat.Name = "labelLat";
            this.labelLat.Size = new System.Drawing.Size(150, 17);
            // 
            // labelLng
            // 
            this.labelLng.AutoSize = false;
            this.labelLng.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.labelLng.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.labelLng.Name = "labelLng";
            this.labelLng.Size = new System.Drawing.Size(150, 17);
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            this.toolStripStatusLabel1.Visible = false;
            // 
            // gMap
            // 
            this.gMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gMap.CanDragMap = true;
            this.gMap.GrayScaleMode = false;
            this.gMap.Location = new System.Drawing.Point(0, -1);
            this.gMap.MarkersEnabled = true;
            this.gMap.MaxZoom = 2;
            this.gMap.MinZoom = 2;
            this.gMap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
            this.gMap.Name = "gMap";
            this.gMap.RoutesEnabled = true;
            this.gMap.ShowTileGridLines = false;
            this.gMap.Size = new System.Drawing.Size(869, 475);
            this.gMap.TabIndex = 1;
            this.gMap.Zoom = 0D;
            // 
            // formMapa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(869, 498);
            this.Controls.Add(this.gMap);
            this.Controls.Add(this.statusStrip1);
            this.MinimizeBox = false;
            this.Name = "formMapa";
            this.Text = "formMapa";
            this.Load += new System.EventHandler(this.formMapa_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.StatusStrip statusStrip1;
        private GMap.NET.WindowsForms.GMapControl gMap;
        private System.Windows.Forms.ToolStripStatusLabel labelLat;
        private System.Windows.Forms.ToolStripStatusLabel labelLng;
        private System.Windows.Forms.ToolStripStatusLabel labelZoom;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    }
}
