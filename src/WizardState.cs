namespace PackManager
{
    using TeltarexPackManagerWrapper;
    using System;
    using System.Collections.Generic;
    using Models;

    /// <summary>
    /// One instance is shared by a window and all its pages, and it carries inputs and results
    /// between them.
    /// </summary>
    public class WizardState
    {
        public WizardState()
        {
            // A null StatusException means no error, and DownloadWindow derives the process exit
            // code from it.
            StatusException = null;
            PackInfo = null;
            // PackName starts empty rather than null. PackPath, BaseUri and the lists stay null
            // unless the chosen DownloadWindow constructor sets them.
            PackName = string.Empty;
        }

        /// <summary>
        /// StatusException
        /// </summary>
        public Exception StatusException { get; set; }
        /// <summary>
        /// PackInfo
        /// </summary>
        public PackSummaryInfo PackInfo { get; set; }
        /// <summary>
        /// PackPath
        /// </summary>
        public string PackPath { get; set; }
        /// <summary>
        /// Teltarex studio logpath
        /// </summary>
        public string logPath { get; set; }
        /// <summary>
        /// PackName
        /// </summary>
        public string PackName { get; set; }
        /// <summary>
        /// BaseUri
        /// </summary>
        public Uri BaseUri { get; set; }
        /// <summary>
        /// CloseWindow
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// Callback to restart teltarex studio
        /// </summary>
        public Action RestartParentProcess { get; set; }
        /// <summary>
        /// Installed pack list
        /// </summary>
        public List<IPack> Packlist { get; set; }
        /// <summary>
        /// Last updated date of pack index file
        /// </summary>
        public string LastUpdatedDate { get; set; }
        /// <summary>
        /// List ot packs selected for perform action :Download and Install(Install/Update)
        /// </summary>
        public List<PackDataSet> selectedPacklist { get; set; }
    }
}
