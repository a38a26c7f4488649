/*
 * Lets the user type a text and pick a file, then hands both to IBloodsuger.ClUploadHomework on a
 * BackgroundWorker. The upload button stays disabled until the worker completes, whatever the
 * result. On success the panel collapses and the leaf reloads its detail; on failure the backend's
 * message appears in the info text.
 */
namespace Belnolia.UI.Bloodsuger.Popups
{
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Belnolia.Interface;
    using Belnolia.Interface.Bloodsuger;
    using Belnolia.UI.Bloodsuger.Node;

    /// <summary>
    /// The homework submission: a text and a file, uploaded through the backend.
    /// </summary>
    public partial class BSUploadGrp : UserControl
    {
        private TBSNode m_actor = null;
        private IBloodsuger mi_bs = null;
        /// <summary>
        /// An empty path means no file was chosen, which the backend contract reads as a text-only
        /// submission.
        /// </summary>
        private string m_filePath = string.Empty;
        /// <summary>
        /// One saved state is enough, because the disabled button allows only one upload at a time.
        /// </summary>
        private BSNodeState me_prevState;
        private BackgroundWorker mw_upload = null;

        public BSUploadGrp(TBSNode actor, IBloodsuger bs)
        {
            InitializeComponent();
            m_actor = actor;
            mi_bs = bs;
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.RestoreDirectory = true;
            // A cancelled dialog keeps the file chosen before, if any.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_filePath = ofd.FileName;
                fileTextBlock.Text = Path.GetFileName(m_filePath);
            }
        }

        private void UploadClick(object sender, RoutedEventArgs e)
        {
            // The worker is created once and reused. Its handlers are attached only here, so
            // repeated clicks do not stack them, and RunWorkerAsync is never called while the
            // worker is busy because the button is disabled.
            if (mw_upload == null)
            {
                mw_upload = new BackgroundWorker();

                mw_upload.DoWork += UploadWorkerDoWork;
                mw_upload.RunWorkerCompleted += UploadWorkerCompleted;
                mw_upload.WorkerReportsProgress = false;
                // Without cancellation support, CancellationPending stays false, so the backend's
                // cancellation checks never fire for an upload.
                mw_upload.WorkerSupportsCancellation = false;
            }

            // The item's view shows the upload while it runs, and gets its state back after.
            me_prevState = m_actor.Node.VNodeState;
            m_actor.Node.VNodeState = BSNodeState.kLocalUploading;
            uploadButton.IsEnabled = false;
            infoTextBlock.Text = string.Empty;
            // The text and path are read here on the UI thread and passed as the argument, because
            // DoWork runs on another thread and must not read controls.
            mw_upload.RunWorkerAsync(new string[] { uploadTextBox.Text, m_filePath });
        }

        void UploadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            string[] param = e.Argument as string[];
            // This runs on a pool thread; only the actor, the backend and the argument array are
            // touched here.
            e.Result = mi_bs.ClUploadHomework(m_actor, param[0], param[1], sender as BackgroundWorker, e);
        }

        void UploadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completed handler runs on the UI thread, so it can restore the item state and
            // the button. Both happen before any error is rethrown, so they never stay stuck.
            m_actor.Node.VNodeState = me_prevState;
            uploadButton.IsEnabled = true;
            if (e.Error != null)
            {
                // An exception from the backend is rethrown here on the UI thread.
                throw e.Error;
            }
            BooleanArgs<string> args = e.Result as BooleanArgs<string>;
            if (args.Success)
            {
                // The open detail reloads to show the new submission.
                this.Visibility = Visibility.Collapsed;
                BSLeafCtrl leaf = m_actor.Node as BSLeafCtrl;
                if (leaf != null)
                {
                    leaf.KeepDetail();
                }
            }
            else
            {
                // On failure the Object of the result carries the backend's message, which follows
                // the fixed prefix.
                infoTextBlock.Text = "上传失败：" + args.Object;
            }
        }
    }
}
