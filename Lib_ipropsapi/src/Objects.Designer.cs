namespace Lib_ipropsapi
{
    using System;

    public class OnErrorArgs : EventArgs
    {
        public OnErrorArgs()
        {}
        public int errorCode { get; set; }
        public string description { get; set; }
    }

    public class NONEArgs : EventArgs
    {
        public NONEArgs()
        {}
    }

    public class OnStatusArgs : EventArgs
    {
        private int _channel;
        private int _status;

        public OnStatusArgs()
        { }

        public int channel
        {
            get { return this._channel; }
            set { this._channel = value; }
        }
        public int status
        {
            get { return this._status; }
            set { this._status = value; }
        }
    }

    internal delegate void ClearImageDelegate();
    internal delegate void CloseDelegate();
    internal delegate int GetFRDelegate();
    internal delegate System.String GetFRTimeDelegate();
    internal delegate int GetPlaySpDelegate();
    internal delegate int GetPlayStDelegate();
    internal delegate System.String GetTitleDelegate(int id);
    internal delegate int OpenDelegate();
    internal delegate int PlayControlByTimeDelegate(string TimeDate, int isDst, int mode);
    internal delegate int PlayCtrlDelegate(int CommandB, int speed, int mode);
    internal delegate int PlayDelegate(int channel, string timedate, int mode);
    internal delegate int PlayLiveDelegate(int channel, int mode);
    internal delegate int SaveBitmapImageDelegate(string fileName);
    internal delegate int SaveJpegImageDelegate(string fileName);
    internal delegate int SetIntelligentViewColorDelegate(int type, int color);
    internal delegate int SetIntelligentViewDelegate(int type, int command);
    internal delegate int SetIntelligentViewSizeDelegate(int type, int size);
    internal delegate int SetIntelligentViewTrackTimeDelegate(int type, int time);
    internal delegate int TitleOperationDelegate(int id, int command, string text, int xPosition, int yPosition, int align, string font, int fontSize, int foreColor, int borderColor, int style);
    internal delegate int getDeviceTypeDelegate();
    internal delegate int getH264ResolutionDelegate();
    internal delegate int getHttpPortDelegate();
    internal delegate int getHttpTimeoutDelegate();
    internal delegate System.String getIPAddrDelegate();
    internal delegate int getJPEGResolutionDelegate();
    internal delegate int getMPEG4ResolutionDelegate();
    internal delegate int getOnErrorEnableDelegate();
    internal delegate int getOnImageRefreshEnableDelegate();
    internal delegate int getOnPlayStatusEnableDelegate();
    internal delegate System.String getPasswordDelegate();
    internal delegate int getSecureCommunicationModeDelegate();
    internal delegate int getStreamFormatDelegate();
    internal delegate System.String getUserNameDelegate();
}
