namespace Belnolia.Interface.Bloodsuger
{
    /// <summary>
    /// The kind of a detail object; the leaf names them by content state, the detail panel by
    /// item kind.
    /// </summary>
    public enum BSObjectType
    {
        kUnknown,
        kContentObject,
        kExpiredObject,
        NOTICE = kUnknown,
        HOMEWORK = kContentObject,
        CWARE = kExpiredObject,
    }

    /// <summary>
    /// kNone is the default, so that the first type a leaf gets differs from it.
    /// </summary>
    public enum BSLeafNodeType
    {
        kNone,
        kNewsPage,
        kCoursePage,
        kLeafUploadTask,
        kLeafReviewTask,
    }

    public enum BSNodeState
    {
        kNormal,
        kLocalMissing,
        kLocalExpired,
        kLocalZombie,
        kLocalGathering,
        kLocalDownloading,
        kLocalUploading,
    }

    public enum BSNodeType
    {
        kRoot,
        kContent,
    }

    /// <summary>
    /// What a course download returns.
    /// </summary>
    public class BSUpdateInfo
    {
    }
}
