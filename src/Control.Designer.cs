namespace MgLive_COM
{
    partial class Control
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.LabelRestTime = new System.Windows.Forms.Label();
            this.ProgressDetect = new System.Windows.Forms.ProgressBar();
            this.LabelState = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.ActionPicture = new System.Windows.Forms.PictureBox();
            this.VideoPlayer = new AForge.Controls.VideoSourcePlayer();
            this.UiPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.ActionPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // LabelRestTime
            // 
            this.LabelRestTime.Font = new System.Drawing.Font("微软雅黑", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LabelRestTime.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(83)))), ((int)(((byte)(83)))));
            this.LabelRestTime.Location = new System.Drawing.Point(200, 85);
            this.LabelRestTime.Name = "LabelRestTime";
            this.LabelRestTime.Size = new System.Drawing.Size(75, 20);
            this.LabelRestTime.TabIndex = 14;
            this.LabelRestTime.Text = "剩余时间";
            // 
            // ProgressDetect
            // 
            this.ProgressDetect.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.ProgressDetect.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(83)))), ((int)(((byte)(83)))));
            this.ProgressDetect.Location = new System.Drawing.Point(280, 85);
            this.ProgressDetect.Name = "ProgressDetect";
            this.ProgressDetect.Size = new System.Drawing.Size(430, 20);
            this.ProgressDetect.Step = 0;
            this.ProgressDetect.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.ProgressDetect.TabIndex = 13;
            // 
            // LabelState
            // 
            this.LabelState.BackColor = System.Drawing.Color.Transparent;
            this.LabelState.Font = new System.Drawing.Font("微软雅黑", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.LabelState.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(83)))), ((int)(((byte)(83)))));
            this.LabelState.Location = new System.Drawing.Point(203, 30);
            this.LabelState.Name = "LabelState";
            this.LabelState.Size = new System.Drawing.Size(524, 50);
            this.LabelState.TabIndex = 11;
            this.LabelState.Text = "Face++人像活体识别";
            this.LabelState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelCopyright
            // 
            this.labelCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelCopyright.ForeColor = System.Drawing.Color.White;
            this.labelCopyright.Location = new System.Drawing.Point(209, 108);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(540, 20);
            this.labelCopyright.TabIndex = 15;
            this.labelCopyright.Text = "Powered by FaceID";
            this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelCopyright.Visible = false;
            // 
            // ActionPicture
            // 
            this.ActionPicture.Image = global::MgLive_COM.Properties.Resources.touxiang;
            this.ActionPicture.ImageLocation = "";
            this.ActionPicture.Location = new System.Drawing.Point(50, 15);
            this.ActionPicture.Name = "ActionPicture";
            this.ActionPicture.Size = new System.Drawing.Size(115, 115);
            this.ActionPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ActionPicture.TabIndex = 12;
            this.ActionPicture.TabStop = false;
            // 
            // VideoPlayer
            // 
            this.VideoPlayer.BackColor = System.Drawing.SystemColors.Control;
            this.VideoPlayer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.VideoPlayer.BorderColor = System.Drawing.Color.Transparent;
            this.VideoPlayer.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.VideoPlayer.Location = new System.Drawing.Point(0, 146);
            this.VideoPlayer.Name = "VideoPlayer";
            this.VideoPlayer.Size = new System.Drawing.Size(728, 653);
            this.VideoPlayer.TabIndex = 6;
            this.VideoPlayer.Text = "s";
            this.VideoPlayer.VideoSource = null;
            this.VideoPlayer.NewFrame += new AForge.Controls.VideoSourcePlayer.NewFrameHandler(this.VideoPlayer_NewFrame);
            // 
            // UiPanel
            // 
            this.UiPanel.BackColor = System.Drawing.Color.Transparent;
            this.UiPanel.BackgroundImage = global::MgLive_COM.Properties.Resources.door;
            this.UiPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.UiPanel.Location = new System.Drawing.Point(0, 146);
            this.UiPanel.Margin = new System.Windows.Forms.Padding(2);
            this.UiPanel.Name = "UiPanel";
            this.UiPanel.Size = new System.Drawing.Size(728, 652);
            this.UiPanel.TabIndex = 16;
            // 
            // Control
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.UiPanel);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.LabelRestTime);
            this.Controls.Add(this.ProgressDetect);
            this.Controls.Add(this.ActionPicture);
            this.Controls.Add(this.LabelState);
            this.Controls.Add(this.VideoPlayer);
            this.Name = "Control";
            this.Size = new System.Drawing.Size(728, 800);
            ((System.ComponentModel.ISupportInitialize)(this.ActionPicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private AForge.Controls.VideoSourcePlayer VideoPlayer;
        private System.Windows.Forms.Label LabelRestTime;
        private System.Windows.Forms.ProgressBar ProgressDetect;
        private System.Windows.Forms.PictureBox ActionPicture;
        private System.Windows.Forms.Label LabelState;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Panel UiPanel;
    }
}
