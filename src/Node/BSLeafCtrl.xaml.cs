/*
 * A WPF tree leaf control for one course node. It draws the node's title line with a status icon,
 * bold text when unread and red text when marked important, and it attaches a context menu. On the
 * first Loaded it builds the menu, resets the state and looks up the node's details in the
 * background; the details choose the leaf type, and the leaf type decides which menu entries and
 * the play button are shown. Downloading, opening, download-then-open and save-as each run on
 * their own reused BackgroundWorker, which calls into BS and then updates VNodeState on the UI
 * thread. BS, Util and Root all come from m_root, so BS and Util stay null until Root is assigned.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.ComponentModel;

using Belnolia.Interface;
using Belnolia.Interface.Bloodsuger;

using Belnolia.UI.Bloodsuger.Popups;

namespace Belnolia.UI.Bloodsuger.Node
{
    /// <summary>
    /// Interaction logic for BSLeafCtrl.xaml
    /// </summary>
    public partial class BSLeafCtrl :
        ABSCtrl
    {
        /// <summary>
        /// Detail panel. OpenDetail creates it on first need and adds it to mainSp, and it is then
        /// kept for the life of the control. Folding only hides it, so expanding again reuses the
        /// same panel.
        /// </summary>
        private BSDetailGrp m_detailGrp = null;
        /// <summary>
        /// Besides running the detail lookup, this field being non-null marks that the first Loaded
        /// has already run.
        /// </summary>
        BackgroundWorker mw_detailInitWorker = null;
        bool m_isSelected;
        bool m_isExpanded;
        /// <summary>
        /// The VLeafType setter adjusts the menu only when the new value differs from this field.
        /// Assigning the value it already holds, including its initial default, leaves the menu as
        /// built.
        /// </summary>
        BSLeafNodeType m_leafType;
        string m_name;
        /// <summary>
        /// A leaf keeps only a flag; VUnreadCount maps it to the counts 0 and 1.
        /// </summary>
        bool m_isUnread;
        bool m_isRedCross;
        BackgroundWorker mw_openLocalFile = null;
        BackgroundWorker mw_downloadFile = null;
        BackgroundWorker mw_downloadOpenFile = null;
        /// <summary>
        /// State saved just before a download starts, so a cancel or failure can put it back.
        /// DownloadFile and DownloadAndOpenFile share this one field.
        /// </summary>
        BSNodeState me_prevState;
        BackgroundWorker mw_saveAsFile = null;
        /// <summary>
        /// Owning tree control, and the only source of BS and Util for this leaf.
        /// </summary>
        BSTreeCtrl m_root = null;

        /// <summary>
        /// Context menu built by InitCourseWareContextMenu. The item fields below are kept so that
        /// VLeafType and the click handlers can change labels, visibility and enabled state later.
        /// </summary>
        ContextMenu mcm_courseWare;
        MenuItem mi_cwMenuUpdate;
        MenuItem mi_cwMenuUpload;
        MenuItem mi_cwMenuMarkRead;
        MenuItem mi_cwMenuMarkIgnore;
        MenuItem mi_cwMenuIsUpdatable;
        MenuItem mi_cwMenuIsNoticable;

        public BSLeafCtrl()
        {
            InitializeComponent();
            this.InitBSCtrl(null, null);
            m_root = null;
            m_detailGrp = null;
            m_isSelected = false;
            m_isExpanded = false;

            // All mouse input goes through maskLine. MouseLeave has two handlers: one drops the
            // hover highlight and the other hides the summary.
            maskLine.MouseLeftButtonDown += titleBar_LeftMouseDown;
            maskLine.MouseRightButtonDown += titleBar_RightMouseDown;
            maskLine.MouseEnter += titleBar_MouseEnter;
            maskLine.MouseLeave += titleBar_MouseLeave;
            maskLine.MouseMove += maskLine_MouseMove;
            maskLine.MouseLeave += maskLine_MouseLeave;

            // Building the menu and starting the detail lookup wait until Loaded. VLeafType writes
            // to the menu items, so the leaf type must not change before the first Loaded has
            // created them.
            this.Loaded += BSLeafCtrl_Loaded;
            // StartSynchronize (the menu's 立即更新) downloads the leaf's file.
            this.SynchronizeRequested += Download_Click;

            // Null here is what lets the first Loaded through its guard.
            mw_detailInitWorker = null;
        }

        private void BSLeafCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is re-added to the
            // visual tree. Only the first Loaded builds the menu and resets the state, so the
            // menu's labels, checks and leaf-type settings and the current state are kept.
            if (mw_detailInitWorker != null)
            {
                return;
            }
            this.Resources["triButton"] = Util.TriButtonTemplate;

            this.InitCourseWareContextMenu();
            // Forcing the base state to kLocalZombie first makes the next assignment differ from
            // it. Otherwise the override's equality check could return early and skip drawing the
            // StatusOK icon for kNormal.
            base.VNodeState = BSNodeState.kLocalZombie;
            this.VNodeState = BSNodeState.kNormal;

            // The worker is created only on the first Loaded, so the detail lookup runs once per
            // control.
            mw_detailInitWorker = new BackgroundWorker();

            mw_detailInitWorker.DoWork += DetailWorkerDoWork;
            mw_detailInitWorker.RunWorkerCompleted += DetailRunWorkerCompleted;
            mw_detailInitWorker.WorkerReportsProgress = false;
            mw_detailInitWorker.WorkerSupportsCancellation = false;

            // Actor is passed as the worker argument, and DetailWorkerDoWork reads it back as a
            // TBSNode on a pool thread.
            mw_detailInitWorker.RunWorkerAsync(this.Actor);
        }

        /// <summary>
        /// Runs on the UI thread once the lookup ends, and rethrows any worker exception there. A
        /// successful result maps the detail type to a leaf type: kUnknown gives a news page,
        /// kContentObject gives an upload task when HMIsUploadable is set and a review task
        /// otherwise, and kExpiredObject gives a course page. Any other type, or a failed lookup,
        /// leaves the leaf type unchanged.
        /// </summary>
        void DetailRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw e.Error;
            }
            else
            {
                BooleanArgs<BSDetailObject> args = e.Result as BooleanArgs<BSDetailObject>;

                if (args.Success)
                {
                    BSDetailObject detail = args.Object;
                    switch (detail.Type)
                    {
                        default:
                            break;
                        case BSObjectType.kUnknown:
                            this.VLeafType = BSLeafNodeType.kNewsPage;
                            break;
                        case BSObjectType.kContentObject:
                            this.VLeafType =
                                detail.HMIsUploadable ? BSLeafNodeType.kLeafUploadTask : BSLeafNodeType.kLeafReviewTask;
                            break;

                        case BSObjectType.kExpiredObject:
                            this.VLeafType = BSLeafNodeType.kCoursePage;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. The worker and its event args are handed to the lookup along with
        /// the node.
        /// </summary>
        void DetailWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            TBSNode node = e.Argument as TBSNode;
            BackgroundWorker w = sender as BackgroundWorker;

            if (this.BS != null)
            {
                e.Result = this.BS.ClGetCourseNodeDetail(node, w, e);
            }
            else
            {
                // With no Root yet there is no BS to ask. A failure result lets the completion
                // handler leave the leaf type alone.
                e.Result = new BooleanArgs<BSDetailObject>(false, null);
            }
        }

        /// <summary>
        /// After the base refresh, the leaf type is reread from Actor. This can replace the type
        /// set by the detail lookup.
        /// </summary>
        public override void VRefresh()
        {
            base.VRefresh();
            this.VLeafType = this.Actor.LeafType;
        }
        /// <summary>
        /// Setting the leaf type reshapes the menu. For example, kLeafReviewTask shows both the
        /// update and upload items and gives the upload item its task-submit label, but disables
        /// it; kLeafUploadTask enables it. kCoursePage shows the play button and a disabled
        /// attachment upload item, and kNewsPage hides both menu items and the play button.
        /// </summary>
        public BSLeafNodeType VLeafType
        {
            get
            {
                return m_leafType;
            }
            set
            {
                if (m_leafType != value)
                {
                    m_leafType = value;
                    switch (m_leafType)
                    {
                        default:
                            break;
                        case BSLeafNodeType.kNewsPage:
                            this.mi_cwMenuUpdate.Visibility = Visibility.Collapsed;
                            this.mi_cwMenuUpload.Visibility = Visibility.Collapsed;
                            this.playButton.Visibility = Visibility.Collapsed;
                            break;
                        case BSLeafNodeType.kCoursePage:
                            this.mi_cwMenuUpdate.Visibility = Visibility.Visible;
                            this.mi_cwMenuUpload.Visibility = Visibility.Visible;
                            this.mi_cwMenuUpload.Header = "上传附件";
                            this.mi_cwMenuUpload.ToolTip = "上传资源附件";
                            this.mi_cwMenuUpload.IsEnabled = false;
                            this.playButton.Visibility = Visibility.Visible;
                            break;
                        case BSLeafNodeType.kLeafUploadTask:
                        case BSLeafNodeType.kLeafReviewTask:
                            this.mi_cwMenuUpdate.Visibility = Visibility.Visible;
                            this.mi_cwMenuUpload.Visibility = Visibility.Visible;
                            this.mi_cwMenuUpload.Header = "上交作业";
                            this.mi_cwMenuUpload.ToolTip = "上交作业";
                            this.mi_cwMenuUpload.IsEnabled = m_leafType == BSLeafNodeType.kLeafUploadTask;
                            this.playButton.Visibility = Visibility.Collapsed;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Every leaf in the tree is normalized first and this one is coloured afterwards. In the
        /// reverse order this leaf's own new selection would be cleared at once. Root must be set.
        /// </summary>
        protected override void OnSelected()
        {
            this.Root.NormalizeAllChildren();
            maskLine.Background = (Brush)this.Resources["selectedColor"];
            m_isSelected = true;
        }

        protected override void OnHighLight()
        {
            maskLine.Background = (Brush)this.Resources["highlightColor"];
        }

        /// <summary>
        /// Clearing m_isSelected lets hover highlighting work on this leaf again.
        /// </summary>
        protected override void OnNormalize()
        {
            maskLine.Background = Brushes.Transparent;
            m_isSelected = false;
        }

        /// <summary>
        /// Only hides and folds the panel; the panel is not removed, and m_detailGrp keeps it.
        /// </summary>
        protected override void OnFold()
        {
            m_isExpanded = false;
            if (m_detailGrp != null)
            {
                m_detailGrp.Visibility = Visibility.Collapsed;
                m_detailGrp.Fold();
            }
        }

        private void ShowUploadBorderDirectly()
        {
            new BSUploadGrp(this.Actor, this.BS);
        }

        /// <summary>
        /// A WPF double click delivers a press with ClickCount 1 and then one with ClickCount 2.
        /// The first press selects the leaf and the second toggles expansion.
        /// </summary>
        void titleBar_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.OnSelected();
            }
            if (e.ClickCount == 2)
            {
                this.IsExpanded = !this.IsExpanded;
            }
        }

        /// <summary>
        /// Selects the leaf before the context menu attached to maskLine opens.
        /// </summary>
        void titleBar_RightMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnSelected();
        }

        /// <summary>
        /// Hover highlighting applies only while the leaf is unselected, so the selection colour
        /// survives the pointer passing over it.
        /// </summary>
        void titleBar_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_isSelected == false)
            {
                this.OnHighLight();
            }
        }

        void titleBar_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_isSelected == false)
            {
                this.OnNormalize();
            }
        }

        /// <summary>
        /// Fetches the summary from BS and shows it again on every mouse move. Root must be set.
        /// </summary>
        void maskLine_MouseMove(object sender, MouseEventArgs e)
        {
            this.Root.Util.ShowSummary(this.Root.BS.DcGetCourseSummary(this.Actor));
        }

        void maskLine_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Root.Util.HideSummary();
        }

        #region Branch control event customization
        /// <summary>
        /// Rebuilds the title from a single Run made from m_name and the unread flag. Both the
        /// VHeader and VUnreadCount setters call this, so a change to either redraws the title.
        /// </summary>
        protected void RefreshHeader()
        {
            text.Inlines.Clear();
            var newHeader = new Run(m_name);
            if (m_isUnread) newHeader.FontWeight = FontWeights.Bold;
            text.Inlines.Add(newHeader);
        }
        #endregion

        #region implementation
        public override BSNodeType Type
        {
            get
            {
                return BSNodeType.kContent;
            }
        }

        /// <summary>
        /// A leaf joins a parent through the parent's AddChildNode. Its own AddChildNode refuses
        /// children.
        /// </summary>
        public override void AddTo(ABSCtrl parent)
        {
            parent.AddChildNode(this);
        }

        public override void Remove()
        {
            m_parent.RemoveChildNode(this);
        }

        /// <summary>
        /// The panel is created only once, but StartDownload runs on every call. Each expand or
        /// upload click therefore reloads the node's details.
        /// </summary>
        protected void OpenDetail()
        {
            if (m_detailGrp == null)
            {
                m_detailGrp = new BSDetailGrp(this.BS, this);
                this.mainSp.Children.Add(m_detailGrp);
            }
            m_detailGrp.StartDownload(this.Actor);
        }

        /// <summary>
        /// Reloads the details only while the leaf is expanded. A collapsed leaf is left as it is.
        /// </summary>
        public void KeepDetail()
        {
            if (this.IsExpanded)
            {
                this.OpenDetail();
            }
        }

        /// <summary>
        /// The worker is created on first use and then reused for every later open.
        /// </summary>
        protected void OpenLocalFile()
        {
            if (mw_openLocalFile == null)
            {
                mw_openLocalFile = new BackgroundWorker();

                mw_openLocalFile.DoWork += OpenLocalFileWorkerDoWork;
                mw_openLocalFile.RunWorkerCompleted += OpenLocalFileWorkerCompleted;
                mw_openLocalFile.WorkerReportsProgress = false;
                mw_openLocalFile.WorkerSupportsCancellation = false;
            }

            // A second request while the file is still being opened is dropped.
            if (!mw_openLocalFile.IsBusy)
            {
                mw_openLocalFile.RunWorkerAsync(this.Actor);
            }
        }

        void OpenLocalFileWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            TBSNode node = e.Argument as TBSNode;
            e.Result = BS.ClExternOpenLocalFile(node, sender as BackgroundWorker, e);
        }

        /// <summary>
        /// A failed open, for example a file missing on disk, leads to the prompt that offers to
        /// download and then open. Answering yes ends in OpenLocalFile again, once the download
        /// succeeds.
        /// </summary>
        void OpenLocalFileWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw e.Error;
            }
            else
            {
                BooleanArgs<String> args = e.Result as BooleanArgs<String>;
                if (!args.Success)
                {
                    this.ReportLocalFileNotFound();
                }
            }
        }

        protected void DownloadFile()
        {
            if (mw_downloadFile == null)
            {
                mw_downloadFile = new BackgroundWorker();

                mw_downloadFile.DoWork += DownloadFileWorkerDoWork;
                mw_downloadFile.RunWorkerCompleted += DownloadFileWorkerCompleted;
                mw_downloadFile.WorkerReportsProgress = false;
                mw_downloadFile.WorkerSupportsCancellation = true;
            }
            // Returning before saving the state matters. Otherwise a second click would overwrite
            // me_prevState with kLocalDownloading, and a cancel or failure would then restore the
            // busy state.
            if (mw_downloadFile.IsBusy)
            {
                return;
            }

            me_prevState = VNodeState;
            this.VNodeState = BSNodeState.kLocalDownloading;
            mw_downloadFile.RunWorkerAsync(this.Actor);
        }

        /// <summary>
        /// The state is restored at once, without waiting for the worker to stop. The completion
        /// handler skips cancelled runs, so it does not change it again.
        /// </summary>
        protected void CancelDownloadFile()
        {
            if (mw_downloadFile != null && mw_downloadFile.IsBusy)
            {
                mw_downloadFile.CancelAsync();
                this.VNodeState = me_prevState;
            }
        }

        /// <summary>
        /// Shared by both download workers. ClDownloadCourse receives the worker and the event
        /// args, so cancellation can reach it.
        /// </summary>
        void DownloadFileWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            TBSNode node = e.Argument as TBSNode;
            e.Result = BS.ClDownloadCourse(node, sender as BackgroundWorker, e);
        }

        void DownloadFileWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed download puts back the state from before it. The saved state is then
            // cleared, so a later cancel with no running download has nothing stale to restore.
            BSNodeState prevState = me_prevState;
            me_prevState = BSNodeState.kNormal;

            if (e.Error != null)
            {
                throw e.Error;
            }
            // A cancelled run has no result, and CancelDownloadFile has already restored the state.
            else if (!e.Cancelled)
            {
                BooleanArgs<BSUpdateInfo> args = e.Result as BooleanArgs<BSUpdateInfo>;
                if (args.Success)
                {
                    // Success always ends in kNormal, whatever the state was before. For example,
                    // kLocalExpired goes to kLocalDownloading and then to kNormal.
                    this.VNodeState = BSNodeState.kNormal;
                }
                else
                {
                    this.VNodeState = prevState;
                }
            }
        }

        public void DownloadAndOpenFile()
        {
            if (mw_downloadOpenFile == null)
            {
                mw_downloadOpenFile = new BackgroundWorker();

                // This worker shares its DoWork with the plain download; both completions read the
                // BooleanArgs<BSUpdateInfo> that ClDownloadCourse produces.
                mw_downloadOpenFile.DoWork += DownloadFileWorkerDoWork;
                mw_downloadOpenFile.RunWorkerCompleted += DownloadAndOpenFileWorkerCompleted;
                mw_downloadOpenFile.WorkerReportsProgress = false;
                mw_downloadOpenFile.WorkerSupportsCancellation = true;
            }

            // Each worker instance is reused, so a request while the same worker is still busy is
            // dropped, here as in DownloadFile and OpenLocalFile.
            if (mw_downloadOpenFile.IsBusy)
            {
                return;
            }
            // Same pattern as DownloadFile: the state is saved before the icon switches to busy.
            me_prevState = VNodeState; this.VNodeState = BSNodeState.kLocalDownloading;

            mw_downloadOpenFile.RunWorkerAsync(this.Actor);
        }

        protected void CancelDownloadAndOpenFile()
        {
            if (mw_downloadOpenFile != null && mw_downloadOpenFile.IsBusy)
            {
                mw_downloadOpenFile.CancelAsync();
                this.VNodeState = me_prevState;
            }
        }
        
        void DownloadAndOpenFileWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw e.Error;
            }
            // A cancelled run has no result, and CancelDownloadAndOpenFile has already restored
            // the state.
            else if (!e.Cancelled)
            {
                BooleanArgs<BSUpdateInfo> args = e.Result as BooleanArgs<BSUpdateInfo>;
                // Only a successful download leads to opening the file. OpenLocalFile then runs on
                // its own worker. A failed one puts back the state from before it.
                if (args.Success)
                {
                    this.VNodeState = BSNodeState.kNormal;
                    this.OpenLocalFile();
                }
                else
                {
                    this.VNodeState = me_prevState;
                }
            }
        }

        /// <summary>
        /// The URL and target path travel to the worker as a two-element string array, which
        /// SaveAsFileWorkerDoWork unpacks by index 0 and 1. Save-as never changes VNodeState.
        /// </summary>
        public void SaveAsFile(string url, string savePath)
        {
            if (mw_saveAsFile == null)
            {
                mw_saveAsFile = new BackgroundWorker();

                mw_saveAsFile.DoWork += SaveAsFileWorkerDoWork;
                mw_saveAsFile.RunWorkerCompleted += SaveAsFileWorkerCompleted;
                mw_saveAsFile.WorkerReportsProgress = false;
            }

            mw_saveAsFile.WorkerSupportsCancellation = true;
            mw_saveAsFile.RunWorkerAsync(new string[] { url, savePath });
        }

        void SaveAsFileWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            String[] param = e.Argument as String[];
            e.Result = BS.ClSaveAsFile(param[0], param[1], sender as BackgroundWorker, e);
        }

        /// <summary>
        /// The outcome is shown in a notification balloon. The success flag picks the message and
        /// the final argument, and info.Object is passed along with both.
        /// </summary>
        void SaveAsFileWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw e.Error;
            }
            if (!e.Cancelled)
            {
                BooleanArgs<String> info = e.Result as BooleanArgs<String>;
                if (info.Success)
                {
                    this.Util.ShowNotifyIconBullbon("Belnolia", "下载任务已全部完成。", info.Object, true);
                }
                else
                {
                    this.Util.ShowNotifyIconBullbon("Belnolia", "下载结束，部分任务失败，点击查看详情", info.Object, false);
                }
            }
        }

        /// <summary>
        /// Yes is the default button. Choosing it starts download-then-open, and No does nothing.
        /// </summary>
        private void ReportLocalFileNotFound()
        {
            MessageBoxResult res = MessageBox.Show("没有找到对应的本地文件，是否立即更新？",
                "Belnolia 文件丢失", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (res == MessageBoxResult.Yes)
            {
                this.DownloadAndOpenFile();
            }
        }

        /// <summary>
        /// Three outcomes: Yes downloads and then opens, No opens the out-of-date local copy as it
        /// is, and Cancel does nothing.
        /// </summary>
        private void ReportLocalFileExpired()
        {
            MessageBoxResult res = MessageBox.Show("监测到您的本地文件已过期，是否先执行更新？",
                "Belnolia 文件过期", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (res == MessageBoxResult.Yes)
            {
                this.DownloadAndOpenFile();
            }
            else if (res == MessageBoxResult.No)
            {
                this.OpenLocalFile();
            }
        }
        #endregion

        #region Properties
        public override string VHeader
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                RefreshHeader();
            }
        }

        /// <summary>
        /// Any nonzero count sets the flag. For example, assigning 5 makes the getter return 1, and
        /// assigning 0 returns 0.
        /// </summary>
        public override int VUnreadCount
        {
            get
            {
                return m_isUnread == false ? 0 : 1;
            }
            set
            {
                m_isUnread = value != 0;
                RefreshHeader();
            }
        }

        /// <summary>
        /// The text turns red when marked important and back to black otherwise.
        /// </summary>
        public override bool VIsRedCross
        {
            get
            {
                return m_isRedCross;
            }
            set
            {
                m_isRedCross = value;
                if (m_isRedCross)
                    text.Foreground = Brushes.Red;
                else
                    text.Foreground = Brushes.Black;
            }
        }

        public override IBloodsuger BS
        {
            get
            {
                if (m_root != null)
                {
                    return m_root.BS;
                }
                return null;
            }
        }

        public override BSNodeUtil Util
        {
            get
            {
                if (m_root != null)
                {
                    return m_root.Util;
                }
                return null;
            }
        }

        public override BSTreeCtrl Root
        {
            get
            {
                return m_root;
            }
            set
            {
                m_root = value;
            }
        }

        /// <summary>
        /// A leaf cannot hold children. Both add and remove throw InvalidOperationException.
        /// </summary>
        internal override void AddChildNode(ABSCtrl child)
        {
            throw new InvalidOperationException("Leaf node doesn't have a child.");
        }

        internal override void RemoveChildNode(ABSCtrl child)
        {
            throw new InvalidOperationException("Leaf node doesn't have a child.");
        }

        /// <summary>
        /// Expanding calls FoldSiblings before showing this leaf's details. An existing panel is
        /// made visible again because OnFold had collapsed it. Assigning the current value does
        /// nothing.
        /// </summary>
        protected override bool IsExpanded
        {
            get
            {
                return m_isExpanded;
            }
            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    if (m_isExpanded)
                    {
                        FoldSiblings();
                        if (m_detailGrp != null)
                        {
                            m_detailGrp.Visibility = Visibility.Visible;
                        }
                        OpenDetail();
                    }
                    else
                    {
                        OnFold();
                    }
                }
            }
        }

        /// <summary>
        /// An equal value returns early, and the icon is left alone. kLocalGathering and any state
        /// not listed also keep the previous icon.
        /// </summary>
        public override BSNodeState VNodeState
        {
            get
            {
                return base.VNodeState;
            }
            set
            {
                if (base.VNodeState == value)
                {
                    return;
                }
                base.VNodeState = value;

                switch (value)
                {
                    default:
                        break;
                    case BSNodeState.kNormal:
                        this.statusIcon.Image = BSResource.StatusOK;
                        break;
                    case BSNodeState.kLocalMissing:
                        this.statusIcon.Image = BSResource.StatusMissing;
                        break;
                    case BSNodeState.kLocalExpired:
                        this.statusIcon.Image = BSResource.StatusExpired;
                        break;
                    case BSNodeState.kLocalZombie:
                        this.statusIcon.Image = BSResource.StatusZombie;
                        break;
                    case BSNodeState.kLocalGathering:
                        break;
                    case BSNodeState.kLocalDownloading:
                    case BSNodeState.kLocalUploading:
                        this.statusIcon.Image = BSResource.StatusBusy;
                        break;
                }
            }
        }
        #endregion

        #region Context menu
        /// <summary>
        /// Both checkable items are set to checked before their Checked handlers are attached.
        /// Building the menu therefore sends no DcSetCourseSynchronizable or DcSetCourseNoticable
        /// calls. The finished menu goes on maskLine, so right-clicking the title line opens it.
        /// </summary>
        public void InitCourseWareContextMenu()
        {
            this.mcm_courseWare = new ContextMenu();

            var mi_menuOpen = new MenuItem();
            mi_menuOpen.Header = "查看详细信息";
            mi_menuOpen.ToolTip = "查看详细信息";
            mi_menuOpen.Click += MenuOpen_Click;
            mcm_courseWare.Items.Add(mi_menuOpen);

            mcm_courseWare.Items.Add(new Separator());

            mi_cwMenuUpdate = new MenuItem();
            mi_cwMenuUpdate.Header = "立即更新";
            mi_cwMenuUpdate.ToolTip = "立即更新此项";
            mi_cwMenuUpdate.Click += this.MenuDownloadUpdate_Click;
            mcm_courseWare.Items.Add(mi_cwMenuUpdate);

            mi_cwMenuUpload = new MenuItem();
            mi_cwMenuUpload.Header = "上交作业";
            mi_cwMenuUpload.ToolTip = "上交作业";
            mi_cwMenuUpload.Click += this.MenuUploadUpdate_Click;
            mi_cwMenuUpload.IsEnabled = true;
            mcm_courseWare.Items.Add(mi_cwMenuUpload);

            mcm_courseWare.Items.Add(new Separator());

            mi_cwMenuMarkRead = new MenuItem();
            mi_cwMenuMarkRead.Header = "标记为已读";
            mi_cwMenuMarkRead.ToolTip = "清除该项目的未读标记";
            mi_cwMenuMarkRead.Click += this.MenuMarkRead_Click;
            mcm_courseWare.Items.Add(mi_cwMenuMarkRead);

            mi_cwMenuMarkIgnore = new MenuItem();
            mi_cwMenuMarkIgnore.Header = "忽略重要标记";
            mi_cwMenuMarkIgnore.ToolTip = "将该项目改为普通标记";
            mi_cwMenuMarkIgnore.Click += this.MenuIgnoreRed_Click;
            mcm_courseWare.Items.Add(mi_cwMenuMarkIgnore);

            mcm_courseWare.Items.Add(new Separator());

            mi_cwMenuIsUpdatable = new MenuItem();
            mi_cwMenuIsUpdatable.Header = "自动更新此项";
            mi_cwMenuIsUpdatable.ToolTip = "选定/取消此课程内容的自动更新功能";
            mi_cwMenuIsUpdatable.IsCheckable = true;
            mi_cwMenuIsUpdatable.IsChecked = true;
            mi_cwMenuIsUpdatable.Checked += this.MenuIsUpdatable_Checked;
            mi_cwMenuIsUpdatable.Unchecked += this.MenuIsUpdatable_Unchecked;
            mcm_courseWare.Items.Add(mi_cwMenuIsUpdatable);

            mi_cwMenuIsNoticable = new MenuItem();
            mi_cwMenuIsNoticable.Header = "订阅提醒此项";
            mi_cwMenuIsNoticable.ToolTip = "选定/取消此课程内容有更新时的提醒功能";
            mi_cwMenuIsNoticable.IsCheckable = true;
            mi_cwMenuIsNoticable.IsChecked = true;
            mi_cwMenuIsNoticable.Checked += this.MenuIsNoticable_Checked;
            mi_cwMenuIsNoticable.Unchecked += this.MenuIsNoticable_Unchecked;
            mcm_courseWare.Items.Add(mi_cwMenuIsNoticable);

            maskLine.ContextMenu = mcm_courseWare;
        }

        void MenuOpen_Click(object sender, RoutedEventArgs e)
        {
            this.IsExpanded = true;
        }

        /// <summary>
        /// Toggles the unread flag and reports the new state through DcMarkRead: false when the
        /// leaf becomes read and true when it becomes unread. The label then switches to offer the
        /// opposite action. Root must be set.
        /// </summary>
        void MenuMarkRead_Click(object sender, RoutedEventArgs e)
        {
            BSTreeCtrl root = this.Root;
            if (this.VUnreadCount != 0)
            {
                this.VUnreadCount = 0;
                root.BS.DcMarkRead(Actor, false);

                mi_cwMenuMarkRead.Header = "标记为未读";
                mi_cwMenuMarkRead.ToolTip = "标记该项目为未读";
            }
            else
            {
                this.VUnreadCount = 1;
                root.BS.DcMarkRead(Actor, true);

                mi_cwMenuMarkRead.Header = "标记为已读";
                mi_cwMenuMarkRead.ToolTip = "清除该项目的未读标记";
            }
        }

        /// <summary>
        /// Toggles the red marking and passes the opposite of the new flag to DcIgnoreNotice. For
        /// example, removing the mark sends true. The label then switches to offer the opposite
        /// action.
        /// </summary>
        void MenuIgnoreRed_Click(object sender, RoutedEventArgs e)
        {
            if (!this.VIsRedCross)
            {
                this.VIsRedCross = true;
                this.BS.DcIgnoreNotice(Actor, false);

                mi_cwMenuMarkIgnore.Header = "忽略重要标记";
                mi_cwMenuMarkIgnore.ToolTip = "将该项目改为普通标记";
            }
            else
            {
                this.VIsRedCross = false;
                this.BS.DcIgnoreNotice(Actor, true);

                mi_cwMenuMarkIgnore.Header = "增加重要标记";
                mi_cwMenuMarkIgnore.ToolTip = "将该项目改为重要标记";
            }
        }

        void MenuDownloadUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.StartSynchronize();
        }

        /// <summary>
        /// Opens or reloads the detail panel and then marks it opened.
        /// </summary>
        void MenuUploadUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.OpenDetail();
            // OpenDetail always leaves m_detailGrp non-null, so this assignment cannot hit a null
            // panel.
            m_detailGrp.IsOpened = true;
        }

        /// <summary>
        /// The setting goes to BS only when Root is set, but the tooltip always changes. The menu
        /// then reflects the choice even with no tree attached.
        /// </summary>
        void MenuIsUpdatable_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (this.Root != null)
            {
                this.Root.BS.DcSetCourseSynchronizable(this.Actor, true);
            }
            item.ToolTip = "取消此课程内容的自动更新功能";
        }

        void MenuIsUpdatable_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (this.Root != null)
            {
                this.Root.BS.DcSetCourseSynchronizable(this.Actor, false);
            }
            item.ToolTip = "选定此课程内容的自动更新功能";
        }

        void MenuIsNoticable_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (this.Root != null)
            {
                this.Root.BS.DcSetCourseNoticable(this.Actor, true);
            }
            item.ToolTip = "取消此课程内容有更新时的提醒功能";
        }

        void MenuIsNoticable_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (this.Root != null)
            {
                this.Root.BS.DcSetCourseNoticable(this.Actor, false);
            }
            item.ToolTip = "选定此课程内容有更新时的提醒功能";
        }

        void MenuSaveAs_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            this.DownloadFile();
        }

        /// <summary>
        /// The current state chooses the action: a missing file gets the download prompt, an
        /// expired one gets the update-or-open prompt, and every other state, busy ones included,
        /// opens the local file directly.
        /// </summary>
        private void PlayClick(object sender, RoutedEventArgs e)
        {
            if (this.VNodeState == BSNodeState.kLocalMissing)
            {
                this.ReportLocalFileNotFound();
            }
            else if (this.VNodeState == BSNodeState.kLocalExpired)
            {
                this.ReportLocalFileExpired();
            }
            else
            {
                this.OpenLocalFile();
            }
        }
    }
}
