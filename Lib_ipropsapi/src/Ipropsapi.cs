/*
 * Wraps a camera video ActiveX control in a WinForms UserControl that fills its area and re-raises
 * the control's errors as its own OnError event. Property getters and the Open, Close, PlayLive,
 * SaveJpegImage, SetIntelligentView and TitleOperation methods check InvokeRequired. Off the UI
 * thread they re-run themselves through Invoke, so the ActiveX call happens on the thread that
 * owns the control. Property setters write straight to the ActiveX control. Callers set the
 * address, port, credentials and secure mode, then call Open and then PlayLive.
 */
namespace Lib_ipropsapi
{
    using System;
    using System.Windows.Forms;

    // カメラ映像表示 ActiveX を載せる UserControl。各メソッドは UI スレッドへ切り替えて呼ぶ
    public class Ipropsapi : UserControl
    {
        /// <summary>
        /// Created together with the wrapper and kept for its whole life; the constructor adds it
        /// to Controls.
        /// </summary>
        private readonly PsapiActiveX.PsapiCtrl axPsapi = new PsapiActiveX.PsapiCtrl();

        public event EventHandler<OnErrorArgs> OnError;

        public Ipropsapi()
        {
            this.axPsapi.Dock = DockStyle.Fill;
            // Re-raises the ActiveX error with this wrapper as sender, copying only the error code
            // and description into a new OnErrorArgs; with no subscriber the error is dropped.
            this.axPsapi.OnError += (s, e) =>
            {
                if (this.OnError != null)
                {
                    this.OnError(this, new OnErrorArgs { errorCode = e.errorCode, description = e.description });
                }
            };
            this.Controls.Add(this.axPsapi);
        }

        public string IPAddr
        {
            get
            {
                // Off the UI thread the getter calls itself through Invoke, where InvokeRequired
                // is false, so the second pass reads the ActiveX value; Invoke returns object,
                // hence the cast.
                if (InvokeRequired) return (string)Invoke(new getIPAddrDelegate(() => this.IPAddr));
                return this.axPsapi.IPAddr;
            }
            set { this.axPsapi.IPAddr = value; }
        }

        public int HttpPort
        {
            get
            {
                if (InvokeRequired) return (int)Invoke(new getHttpPortDelegate(() => this.HttpPort));
                return this.axPsapi.HttpPort;
            }
            set { this.axPsapi.HttpPort = value; }
        }

        public string UserName
        {
            get
            {
                if (InvokeRequired) return (string)Invoke(new getUserNameDelegate(() => this.UserName));
                return this.axPsapi.UserName;
            }
            set { this.axPsapi.UserName = value; }
        }

        public string Password
        {
            get
            {
                if (InvokeRequired) return (string)Invoke(new getPasswordDelegate(() => this.Password));
                return this.axPsapi.Password;
            }
            set { this.axPsapi.Password = value; }
        }

        public int SecureCommunicationMode
        {
            get
            {
                if (InvokeRequired) return (int)Invoke(new getSecureCommunicationModeDelegate(() => this.SecureCommunicationMode));
                return this.axPsapi.SecureCommunicationMode;
            }
            set { this.axPsapi.SecureCommunicationMode = value; }
        }

        public int Open()
        {
            // Invoke hands back the boxed int from the UI-thread call, so a background caller gets
            // the ActiveX return code unchanged.
            if (InvokeRequired) return (int)Invoke(new OpenDelegate(Open));
            return this.axPsapi.Open();
        }

        public void Close()
        {
            if (InvokeRequired)
            {
                Invoke(new CloseDelegate(Close));
                return;
            }
            this.axPsapi.Close();
        }

        public int PlayLive(int channel, int mode)
        {
            // Arguments go to Invoke in the delegate's parameter order; a different order or count
            // fails when the delegate runs.
            if (InvokeRequired) return (int)Invoke(new PlayLiveDelegate(PlayLive), channel, mode);
            return this.axPsapi.PlayLive(channel, mode);
        }

        public int SaveJpegImage(string fileName)
        {
            if (InvokeRequired) return (int)Invoke(new SaveJpegImageDelegate(SaveJpegImage), fileName);
            return this.axPsapi.SaveJpegImage(fileName);
        }

        public int SetIntelligentView(int type, int command)
        {
            if (InvokeRequired) return (int)Invoke(new SetIntelligentViewDelegate(SetIntelligentView), type, command);
            return this.axPsapi.SetIntelligentView(type, command);
        }

        public int TitleOperation(int id, int command, string text, int xPosition, int yPosition, int align, string font, int fontSize, int foreColor, int borderColor, int style)
        {
            if (InvokeRequired) return (int)Invoke(new TitleOperationDelegate(TitleOperation), id, command, text, xPosition, yPosition, align, font, fontSize, foreColor, borderColor, style);
            return this.axPsapi.TitleOperation(id, command, text, xPosition, yPosition, align, font, fontSize, foreColor, borderColor, style);
        }
    }
}
