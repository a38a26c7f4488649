/*
 * Shows the details of one course node inside a popup. The control starts on a waiting panel.
 * StartDownload runs a BackgroundWorker that fetches the details through the IBloodsuger service.
 * On success DisplayBSObject fills the controls for a notice, courseware or homework object and
 * switches to the detail panel; on failure the waiting text turns red. File names and URLs of the
 * shown object are kept in fields so the click handlers can later open or save those files through
 * the node cast to BSLeafCtrl. An upload panel is created on first use, hosted in tailGrid, and
 * taken out again by Fold.
 */
namespace Belnolia.UI.Bloodsuger.Popups
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Belnolia.Interface;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Markup;
    using Belnolia.Interface.Bloodsuger;
    using Belnolia.UI.Bloodsuger.Node;
    using System.ComponentModel;
    using System.Windows.Media.Animation;
    using Belnolia.UI.Bloodsuger.Util;

    /// <summary>
    /// BSDetailGrp.xaml 的交互逻辑
    /// </summary>
    public partial class BSDetailGrp : UserControl, IDisposable
    {
        /// <summary>
        /// 宽度常量
        /// </summary>
        public static readonly double sc_fwidth = 300.0;
        /// <summary>
        /// 展开时最大高度常量
        /// </summary>
        public static readonly double sc_maxHeight = 500.0;
        /// <summary>
        /// 折叠时最小高度常量
        /// </summary>
        public static readonly double sc_waitHeight = 50;

        private IBloodsuger mi_bs = null;
        private IBSNode m_node = null;
        private BSUploadGrp m_up = null;
        private bool m_isOpened = false;
        /// <summary>
        /// These name/URL pairs are written only by the DisplayBSObject branches that show the
        /// matching file and are read by the save-as handlers. When a later object has no such
        /// file, the fields keep the values from the earlier object.
        /// </summary>
        string mt_attachFileName;
        string mt_uploadFileName;
        string mt_evalFileName;
        string mt_attachFileUrl;
        string mt_uploadFileUrl;
        string mt_evalFileUrl;
        /// <summary>
        /// This worker is replaced by each StartDownload call, and the completed handler compares
        /// its sender with this field to ignore results from replaced workers.
        /// </summary>
        private BackgroundWorker mw_worker;

        public BSDetailGrp(IBloodsuger bs, IBSNode node)
        {
            InitializeComponent();
            RegisterWorker();
            // Every time the control is loaded it goes back to the waiting panel, even if details
            // were displayed before.
            this.Loaded += BSDetailGrp_Loaded;
            mi_bs = bs;
            m_node = node;
            m_up = null;
        }

        void BSDetailGrp_Loaded(object sender, RoutedEventArgs e)
        {
            IsOpened = false;
        }

        /// <summary>
        /// Swaps the single child of contentGrid between the opening panel and the opened panel;
        /// only one of them is ever attached after a set.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return m_isOpened;
            }
            set
            {
                m_isOpened = value;
                if (m_isOpened == false)
                {
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(spOpening);
                }
                else
                {
                    contentGrid.Children.Clear();
                    contentGrid.Children.Add(spOpened);
                }
            }
        }

        /// <summary>
        /// A null object returns without changing anything. For the three known types, each branch
        /// sets the visibility of the attachment row, the due date, and the upload and evaluation
        /// sections, so controls left over from a previous object of another type are hidden. Any
        /// other type leaves the controls as they were but still switches to the detail panel.
        /// </summary>
        public void DisplayBSObject(BSDetailObject bsObj)
        {
            if (bsObj == null)
                return;
            if (bsObj.Type == BSObjectType.NOTICE)
            {
                this.noticeHeader.Text = bsObj.NoticeHeader;
                // The HTML notice text is converted to a XAML string and read back through a
                // UTF-32 byte stream. Because of the "as" cast, a root element that is not a
                // FlowDocument leaves the rich block with a null document.
                string xaml = HTMLConverter.HtmlToXamlConverter.ConvertHtmlToXaml(bsObj.NoticeText, true);
                using (MemoryStream ms = new MemoryStream(Encoding.UTF32.GetBytes(xaml)))
                {
                    FlowDocument doc = XamlReader.Load(ms) as FlowDocument;
                    this.noticeRichBlock.Document = doc;
                }
                this.noticeAttachPlank.Visibility = Visibility.Collapsed;
                this.dueDayLabel.Visibility = Visibility.Collapsed;
                this.uploadGroupBox.Visibility = Visibility.Collapsed;
                this.evalGroupBox.Visibility = Visibility.Collapsed;
                this.evalExpander.Visibility = Visibility.Collapsed;
            }
            else if (bsObj.Type == BSObjectType.CWARE)
            {
                this.noticeHeader.Text = bsObj.CWTitle;
                this.noticeRichBlock.Document = new FlowDocument(new Paragraph(new Run(bsObj.CWDescript)));
                this.attachHyperlink.Inlines.Clear();
                this.attachHyperlink.Inlines.Add(bsObj.CWFileName);
                mt_attachFileName = bsObj.CWFileName;
                mt_attachFileUrl = bsObj.CWFileUrl;
                this.attachHyperlink.ToolTip = "大小：" + bsObj.CWFileSize + "\t上传时间：" + bsObj.CWUploadTime;
                // The extension keeps its dot and starts at the last dot, so "report.v2.docx"
                // gives ".docx"; a name without a dot passes null to GetFileIcon.
                int index = bsObj.CWFileName.LastIndexOf(".");
                string ext = (index == -1 ? null : bsObj.CWFileName.Substring(index));
                this.attachIcon.Source = IconReader.ConvertFromIcon(IconReader.GetFileIcon(ext, IconReader.IconSize.SMALL, false));
                this.noticeAttachPlank.Visibility = Visibility.Visible;
                this.dueDayLabel.Visibility = Visibility.Collapsed;
                this.uploadGroupBox.Visibility = Visibility.Collapsed;
                this.evalGroupBox.Visibility = Visibility.Collapsed;
                this.evalExpander.Visibility = Visibility.Collapsed;
            }
            else if (bsObj.Type == BSObjectType.HOMEWORK)
            {
                this.noticeHeader.Text = bsObj.HMTitle;
                this.noticeRichBlock.Document = new FlowDocument(new Paragraph(new Run(bsObj.HMSpec)));
                // With no attachment name only the attachment row is hidden; the stored attachment
                // name and URL are not cleared.
                if (bsObj.HMAttachFileName != string.Empty)
                {
                    attachHyperlink.Inlines.Clear();
                    attachHyperlink.Inlines.Add(bsObj.HMAttachFileName);
                    attachHyperlink.ToolTip = "发布时间：" + bsObj.HMStartDate;
                    mt_attachFileName = bsObj.HMAttachFileName;
                    mt_attachFileUrl = bsObj.HMAttachFileUrl;
                    int index = bsObj.HMAttachFileName.LastIndexOf(".");
                    string ext = (index == -1 ? null : bsObj.HMAttachFileName.Substring(index));
                    attachIcon.Source = IconReader.ConvertFromIcon(IconReader.GetFileIcon(ext, IconReader.IconSize.SMALL, false));
                    noticeAttachPlank.Visibility = Visibility.Visible;
                }
                else
                {
                    noticeAttachPlank.Visibility = Visibility.Collapsed;
                }
                this.uploadGroupBox.Visibility = Visibility.Visible;
                this.evalGroupBox.Visibility = Visibility.Visible;
                this.dueDayLabel.Visibility = Visibility.Visible;
                this.evalExpander.Visibility = Visibility.Visible;

                this.dueDayLabel.Content = "截止日期：" + bsObj.HMDueDate;
                // When a submission exists, its text is shown left-aligned and re-upload is
                // hidden. Save-as is enabled only if the submission has a file name. Otherwise a
                // bold placeholder is centred and re-upload follows the uploadable flag.
                if (bsObj.HMIsUploaded == true)
                {
                    submitTextBlock.Inlines.Clear();
                    submitTextBlock.Inlines.Add(bsObj.HMUploadText);
                    submitTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                    if (bsObj.HMUploadFileName != string.Empty)
                    {
                        submitHyperlink.Inlines.Clear();
                        submitHyperlink.Inlines.Add(bsObj.HMUploadFileName);
                        submitHyperlink.ToolTip = "大小: " + bsObj.HMUploadFileSize;
                        mt_uploadFileName = bsObj.HMUploadFileName;
                        mt_uploadFileUrl = bsObj.HMUploadFileUrl;
                        int index = bsObj.HMUploadFileName.LastIndexOf(".");
                        string ext = (index == -1 ? null : bsObj.HMUploadFileName.Substring(index));
                        uploadIcon.Source = IconReader.ConvertFromIcon(IconReader.GetFileIcon(ext, IconReader.IconSize.SMALL, false));
                        submitAttachPlank.Visibility = Visibility.Visible;
                        submitActionSaveAsButton.IsEnabled = true;
                    }
                    else
                    {
                        submitAttachPlank.Visibility = Visibility.Collapsed;
                        submitActionSaveAsButton.IsEnabled = false;
                    }
                    reUploadButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    submitTextBlock.Inlines.Clear();
                    submitTextBlock.Inlines.Add(new Bold(new Run("尚未提交")));
                    submitTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    submitAttachPlank.Visibility = Visibility.Collapsed;
                    submitActionSaveAsButton.IsEnabled = false;

                    reUploadButton.Visibility = bsObj.HMIsUploadable ? Visibility.Visible : Visibility.Collapsed;
                }
                // The upload button depends only on HMIsUploadable, whether or not something was
                // already submitted.
                uploadButton.Visibility = bsObj.HMIsUploadable ? Visibility.Visible : Visibility.Collapsed;
                // An empty score means not yet graded. With a score, the expander opens only if
                // the comment text (trimmed) or the evaluation file name is non-empty. For
                // example, score "90" with comment text "  " and no file name gives the no-comment
                // header and a disabled expander, yet the untrimmed "  " is still put into the
                // text block because the check below does not trim.
                if (bsObj.HMEvalScore != string.Empty)
                {
                    if (bsObj.HMEvalText.Trim() != string.Empty || bsObj.HMEvalFileName != string.Empty)
                    {
                        evalExpander.Header = "得分：" + bsObj.HMEvalScore + "，查看评语";
                        evalExpander.IsEnabled = true;
                    }
                    else
                    {
                        evalExpander.Header = "得分：" + bsObj.HMEvalScore + "，无评语";
                        evalExpander.IsExpanded = false;
                        evalExpander.IsEnabled = false;
                    }
                    if (bsObj.HMEvalText != string.Empty)
                    {
                        evalTextBlock.Inlines.Clear();
                        evalTextBlock.Inlines.Add(bsObj.HMEvalText);
                    }
                    // The evaluation file row follows HMEvalFileExist, not whether HMEvalFileName
                    // is empty.
                    if (bsObj.HMEvalFileExist == true)
                    {
                        evalHyperlink.Inlines.Clear();
                        evalHyperlink.Inlines.Add(bsObj.HMEvalFileName);
                        mt_evalFileName = bsObj.HMEvalFileName;
                        mt_evalFileUrl = bsObj.HMEvalFileUrl;
                        int index = bsObj.HMEvalFileName.LastIndexOf(".");
                        string ext = (index == -1 ? null : bsObj.HMEvalFileName.Substring(index));
                        evalIcon.Source = IconReader.ConvertFromIcon(IconReader.GetFileIcon(ext, IconReader.IconSize.SMALL, false));
                        evalAttachPlank.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        evalAttachPlank.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    evalExpander.Header = "暂未批改";
                    evalExpander.IsExpanded = false;
                    evalExpander.IsEnabled = false;
                }
            }
            // Reached for every non-null object, so the detail panel replaces the waiting panel
            // whichever branch ran.
            IsOpened = true;
        }

        #region close operations

        /// <summary>
        /// The upload panel is detached but kept in m_up, so the next UploadClick reuses the same
        /// instance.
        /// </summary>
        internal void Fold()
        {
            IsOpened = false;
            if (m_up != null)
                this.tailGrid.Children.Remove(m_up);
        }

        #endregion

        #region user control operation

        private void Attachment_Click(object sender, RoutedEventArgs e)
        {
            // Opening works only when the node is a BSLeafCtrl; for any other node the click does
            // nothing.
            BSLeafCtrl leaf = m_node as BSLeafCtrl;
            if (leaf != null)
                leaf.DownloadAndOpenFile();
        }

        private void Eval_Click(object sender, RoutedEventArgs e)
        {
            BSLeafCtrl leaf = m_node as BSLeafCtrl;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.RestoreDirectory = true;
            // The suggested name and the URL passed to SaveAsFile come from the evaluation fields
            // set by the last DisplayBSObject.
            sfd.FileName = mt_evalFileName;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                leaf.SaveAsFile(mt_evalFileUrl, sfd.FileName);
        }

        #endregion user control operation

        #region download methods

        private void ReportOpenFail()
        {
            // The failure text is written only while the waiting panel is attached; if details are
            // already shown, nothing visible changes.
            if (IsOpened == false)
            {
                openingInfo.Content = "非常遗憾，打开失败……";
                openingInfo.Foreground = Brushes.Red;
            }
        }

        private void RegisterWorker()
        {
            mw_worker = new BackgroundWorker();
            mw_worker.DoWork += GetCourseNodeDetailWorkerDoWork;
            mw_worker.RunWorkerCompleted += GetCourseNodeDetailWorkerCompleted;
            mw_worker.WorkerReportsProgress = false;
            // Cancellation support is what lets StopDownload call CancelAsync without throwing.
            mw_worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// A new worker is created on every call, so calling this while a previous download runs
        /// does not throw for a busy worker; the old one is asked to cancel and its result is
        /// dropped. A failure text left by an earlier download goes back to the waiting text.
        /// </summary>
        public void StartDownload(TBSNode node)
        {
            openingInfo.Content = "正在打开……";
            // ClearValue drops the red foreground set by ReportOpenFail, so the label takes its
            // foreground from style or inheritance again.
            openingInfo.ClearValue(Label.ForegroundProperty);
            // The old worker is told to stop before a new one is assigned, because once mw_worker
            // points at the new worker the old worker's completion no longer matches the sender
            // and is ignored.
            StopDownload();
            RegisterWorker();
            mw_worker.RunWorkerAsync(node);
        }

        public void StopDownload()
        {
            // CancelAsync only sets CancellationPending. The worker and its event args are passed
            // to ClGetCourseNodeDetail, which is where that flag can be seen and e.Cancel set.
            if (mw_worker != null && mw_worker.IsBusy)
                mw_worker.CancelAsync();
        }

        private void GetCourseNodeDetailWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            TBSNode node = e.Argument as TBSNode;
            // This runs off the UI thread, so it touches no controls and hands its result to the
            // completed handler through e.Result.
            System.Threading.Thread.Sleep(100);
            e.Result = mi_bs.ClGetCourseNodeDetail(node, sender as BackgroundWorker, e);
        }

        private void GetCourseNodeDetailWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completed event is raised on the thread that started the worker, so a service
            // exception is rethrown there.
            if (e.Error != null)
                throw e.Error;
            // Only the newest worker's result is shown.
            if (e.Cancelled == false && sender == mw_worker)
            {
                // Assumes the service always returns a BooleanArgs of BSDetailObject when not
                // cancelled; any other result makes args null.
                BooleanArgs<BSDetailObject> args = e.Result as BooleanArgs<BSDetailObject>;
                if (args.Success == true)
                {
                    DisplayBSObject(args.Object);
                }
                else
                {
                    ReportOpenFail();
                }
            }
        }

        #endregion

        private void AttachmentSaveAsClick(object sender, RoutedEventArgs e)
        {
            BSLeafCtrl leaf = m_node as BSLeafCtrl;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.RestoreDirectory = true;
            sfd.FileName = mt_attachFileName;
            // The filter is the text after the last dot: "notes.pdf" gives "pdf
            // File(*.pdf)|*.pdf|All Files(*.*)|*.*". A name with no dot makes LastIndexOf return
            // -1, and adding 1 gives 0, so the whole name is used.
            string filter = mt_attachFileName.Substring(mt_attachFileName.LastIndexOf(".") + 1);
            sfd.Filter = string.Format("{0} File(*.{0})|*.{0}|All Files(*.*)|*.*", filter);
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                leaf.SaveAsFile(mt_attachFileUrl, sfd.FileName);
        }

        private void UploadClick(object sender, RoutedEventArgs e)
        {
            // The first click creates the panel for the node's Actor. Later clicks clear tailGrid
            // first so the same panel is not added twice, which also removes any other children of
            // tailGrid.
            if (m_up == null)
            {
                m_up = new BSUploadGrp(m_node.Actor, mi_bs);
            }
            else
            {
                tailGrid.Children.Clear();
            }
            m_up.Visibility = Visibility.Visible;
            tailGrid.Children.Add(m_up);
        }

        /// <summary>
        /// Suggested name, filter and the file saved all come from the submission fields.
        /// </summary>
        private void HomeworkSaveAsClick(object sender, RoutedEventArgs e)
        {
            BSLeafCtrl leaf = m_node as BSLeafCtrl;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.RestoreDirectory = true;
            sfd.FileName = mt_uploadFileName;
            // Same derivation as the attachment filter, e.g. "hw1.zip" gives "zip File|*.zip|All
            // Files(*.*)|*.*", with no pattern in the first label.
            string filter = mt_uploadFileName.Substring(mt_uploadFileName.LastIndexOf(".") + 1);
            sfd.Filter = string.Format("{0} File|*.{0}|All Files(*.*)|*.*", filter);
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                leaf.SaveAsFile(mt_uploadFileUrl, sfd.FileName);
        }

        #region IDisposable 成员

        public void Dispose()
        {
        }

        #endregion IDisposable 成员
    }
}
