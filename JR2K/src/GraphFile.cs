using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ACR.JR2K
{
    /// <summary>
    /// Class containing data for a CEM 2000 file
    /// </summary>
    public class GraphFile : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// All fields start at their defaults: null titles and password, zero counts and rights,
        /// and an empty logger collection.
        /// </summary>
        public GraphFile()
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a title here raises no change notification, so a view showing it needs
        /// refreshing another way.
        /// </summary>
        private string zz_GraphTitle;
        /// <summary>
        /// 132 Byte Unicode string containing the graph title
        /// </summary>
        public string GraphTitle
        {
            get { return zz_GraphTitle; }
            set { zz_GraphTitle = value; }
        }

        private string zz_GraphSubtitle;
        /// <summary>
        /// 132 Byte Unicode string containing the subtitle of the graph
        /// </summary>
        public string GraphSubtitle
        {
            get { return zz_GraphSubtitle; }
            set { zz_GraphSubtitle = value; }
        }

        /// <summary>
        /// Stored as read from the file. Nothing here keeps it equal to GraphLoggerObjects.Count,
        /// so loops over loggers should use the collection.
        /// </summary>
        private ushort zz_NumberOfLoggers;
        /// <summary>
        /// UShort containing the number of loggers present in the graph
        /// </summary>
        public ushort NumberOfLoggers
        {
            get { return zz_NumberOfLoggers; }
            set { zz_NumberOfLoggers = value; }
        }

        private short zz_DownloadVersion;
        /// <summary>
        /// Short containing the version of CEM that it was downloaded with. Will be 102,104,202,204,205,210,225,230
        /// </summary>
        public short DownloadVersion
        {
            get { return zz_DownloadVersion; }
            set { zz_DownloadVersion = value; }
        }

        private string zz_Password;
        /// <summary>
        /// 8 Byte string containing a password
        /// </summary>
        public string Password
        {
            get { return zz_Password; }
            set { zz_Password = value; }
        }

        private byte zz_Rights;
        /// <summary>
        /// Byte specifying the rights. 1 for full access, 0 for restricted
        /// </summary>
        public byte Rights
        {
            get { return zz_Rights; }
            set { zz_Rights = value; }
        }

        /// <summary>
        /// Starts empty rather than null so loggers can be added straight away. The setter swaps
        /// the instance without raising PropertyChanged, so a view bound to the old collection
        /// keeps showing it.
        /// </summary>
        private ObservableCollection<GraphLogger> zz_GraphLoggerObjects = new ObservableCollection<GraphLogger>();
        /// <summary>
        /// ObservableCollection holding GraphLogger objects
        /// </summary>
        public ObservableCollection<GraphLogger> GraphLoggerObjects
        {
            get { return zz_GraphLoggerObjects; }
            set { zz_GraphLoggerObjects = value; }
        }


        #endregion

        #region Events and Methods for OnChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Creates the property changed event
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // only raise the event if anyone's listening
           if (PropertyChanged != null)
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
}
