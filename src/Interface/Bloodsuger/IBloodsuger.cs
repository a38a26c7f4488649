using System.ComponentModel;

namespace Belnolia.Interface.Bloodsuger
{
    /// <summary>
    /// The course backend handed to the controls. The Cl... calls run on a BackgroundWorker and
    /// receive it with its DoWorkEventArgs, so that they can observe cancellation and set e.Cancel.
    /// </summary>
    public interface IBloodsuger
    {
        IBSNodeFactory Factory { get; }

        BooleanArgs<BSDetailObject> ClGetCourseNodeDetail(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClExternOpenLocalFile(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSUpdateInfo> ClDownloadCourse(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClSaveAsFile(string url, string savePath, BackgroundWorker worker, DoWorkEventArgs e);
        /// <summary>
        /// Submits the homework's text and file; filePath is empty when no file is handed in.
        /// </summary>
        BooleanArgs<string> ClUploadHomework(TBSNode node, string text, string filePath, BackgroundWorker worker, DoWorkEventArgs e);

        string DcGetCourseSummary(TBSNode node);
        void DcMarkRead(TBSNode node, bool unread);
        void DcIgnoreNotice(TBSNode node, bool ignore);
        void DcSetCourseSynchronizable(TBSNode node, bool synchronizable);
        void DcSetCourseNoticable(TBSNode node, bool noticable);
    }

    /// <summary>
    /// Queries a node's state and refreshes the view that shows it.
    /// </summary>
    public interface IBSNodeFactory
    {
        void QueryNode(TBSNode node);
    }
}
