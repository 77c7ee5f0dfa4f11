// スタンドイン: カメラと映像表示 ActiveX の代わり（機器そのものは再現しない）。
// 接続先・チャンネル・時刻を描いた映像を生成して表示し、要求に応じて顔検出枠と文字を重ねる。
// 映像を JPEG で保存でき、Open に失敗すると OnError を発生させる。
namespace PsapiActiveX
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Net;
    using System.Windows.Forms;

    public class PsapiErrorEventArgs : EventArgs
    {
        public int errorCode { get; set; }
        public string description { get; set; }
    }

    public class PsapiCtrl : Control
    {
        public const int FRAME_WIDTH = 640;
        public const int FRAME_HEIGHT = 480;

        private readonly Timer timer = new Timer();
        private bool opened;
        private int channel;
        private bool faceFrame;
        private string titleText;
        private Point titlePos;
        private int titleSize = 12;
        private Color titleColor = Color.White;

        public string IPAddr { get; set; }
        public int HttpPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int SecureCommunicationMode { get; set; }

        public event EventHandler<PsapiErrorEventArgs> OnError;

        public PsapiCtrl()
        {
            this.DoubleBuffered = true;
            this.timer.Interval = 1000;
            this.timer.Tick += (s, e) => this.Invalidate();
        }

        // 接続先の指定が正しければ 0、誤っていれば OnError を発生させて -1
        public int Open()
        {
            IPAddress addr;
            if (!IPAddress.TryParse(this.IPAddr, out addr) || this.HttpPort <= 0 || this.HttpPort > 65535)
            {
                this.opened = false;
                if (this.OnError != null)
                {
                    this.OnError(this, new PsapiErrorEventArgs { errorCode = -1, description = "Open failed: " + this.IPAddr + ":" + this.HttpPort });
                }
                return -1;
            }
            this.opened = true;
            return 0;
        }

        public void Close()
        {
            this.opened = false;
            this.timer.Stop();
            this.Invalidate();
        }

        public int PlayLive(int channel, int mode)
        {
            if (!this.opened)
            {
                return -1;
            }
            this.channel = channel;
            this.timer.Start();
            this.Invalidate();
            return 0;
        }

        public int SaveJpegImage(string fileName)
        {
            if (!this.opened)
            {
                return -1;
            }
            using (Bitmap bmp = this.CreateFrame())
            {
                bmp.Save(fileName, ImageFormat.Jpeg);
            }
            return 0;
        }

        // command 1 で顔検出枠を表示、0 で非表示
        public int SetIntelligentView(int type, int command)
        {
            this.faceFrame = command != 0;
            this.Invalidate();
            return 0;
        }

        // textType 0 で文字を消す。それ以外は text を (x, y) に描く
        public int TitleOperation(int id, int textType, string text, int x, int y, int colorType, string font, int fontSize, int foreColor, int waitTimerType, int waitTime)
        {
            this.titleText = textType == 0 ? null : text;
            this.titlePos = new Point(x, y);
            this.titleSize = fontSize > 0 ? fontSize : 12;
            this.titleColor = Color.FromArgb(255, Color.FromArgb(foreColor));
            this.Invalidate();
            return 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap bmp = this.CreateFrame())
            {
                e.Graphics.DrawImage(bmp, 0, 0, this.Width, this.Height);
            }
        }

        private Bitmap CreateFrame()
        {
            Bitmap bmp = new Bitmap(FRAME_WIDTH, FRAME_HEIGHT);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14))
            {
                g.Clear(Color.FromArgb(40, 60, 80));
                if (this.opened)
                {
                    int side = FRAME_HEIGHT / 2;
                    g.FillEllipse(Brushes.Tan, (FRAME_WIDTH - side) / 2, (FRAME_HEIGHT - side) / 2, side, side);
                    g.DrawString(this.IPAddr + "  ch" + this.channel + "  " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), font, Brushes.White, 8, 8);
                    if (this.faceFrame)
                    {
                        g.DrawRectangle(Pens.Lime, (FRAME_WIDTH - side) / 2, (FRAME_HEIGHT - side) / 2, side, side);
                    }
                }
                if (this.titleText != null)
                {
                    using (Font tf = new Font(FontFamily.GenericSansSerif, this.titleSize))
                    using (Brush b = new SolidBrush(this.titleColor))
                    {
                        g.DrawString(this.titleText, tf, b, this.titlePos);
                    }
                }
            }
            return bmp;
        }
    }
}
