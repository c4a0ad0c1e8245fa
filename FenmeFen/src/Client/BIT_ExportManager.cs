/*
 * Export manager that the plugin definition creates for each export. It asks for the plugin's
 * files to be included and otherwise does nothing. The start, complete, cancel and fail callbacks
 * are empty, the error message is always empty, and progress always reads 100.
 */
using System;
using System.Windows.Forms;
using VideoOS.Platform.Client;
using VideoOS.Platform;
using FenmeFen.Logger;

namespace FenmeFen.Client
{
    public class BIT_ExportManager : ExportManager
    {
        public BIT_ExportManager(ExportParameters exportParameters) :
            base(exportParameters)
        { }

        #region ExportManager implementation

        public override bool IncludePluginFilesInExport
        {
            get { return true; }
        }

        public override void ExportCancelled()
        {
        }

        public override void ExportComplete()
        {
        }

        public override void ExportFailed()
        {
        }

        public override void ExportStarting()
        {
        }

        public override string LastErrorMessage
        {
            get { return ""; }
        }

        public override int Progress
        {
            get { return 100; }
        }

        #endregion

    }
}
