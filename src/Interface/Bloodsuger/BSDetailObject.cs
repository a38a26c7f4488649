/*
 * Holds the detail of one course item in three groups of properties: Notice for notices, CW for
 * courseware and HM for homework. Type says which group applies, and the summary and state code
 * choose by it.
 */
namespace Belnolia.Interface.Bloodsuger
{
    /// <summary>
    /// The detail of a notice, courseware or homework item. Text fields start empty, never null.
    /// </summary>
    public class BSDetailObject
    {
        /// <summary>
        /// NOTICE has the same value as kUnknown, which is the enum default, so a new object whose
        /// Type is never set counts as a notice.
        /// </summary>
        public BSObjectType Type { get; set; }

        public string NoticeHeader { get; set; } = "";
        public string NoticeText { get; set; } = "";

        public string CWTitle { get; set; } = "";
        public string CWDescript { get; set; } = "";
        public string CWFileName { get; set; } = "";
        public string CWFileUrl { get; set; } = "";
        /// <summary>
        /// Sizes and dates are held as display text, not as numbers.
        /// </summary>
        public string CWFileSize { get; set; } = "";
        public string CWUploadTime { get; set; } = "";

        public string HMTitle { get; set; } = "";
        public string HMSpec { get; set; } = "";
        public string HMStartDate { get; set; } = "";
        public string HMDueDate { get; set; } = "";
        public string HMAttachFileName { get; set; } = "";
        public string HMAttachFileUrl { get; set; } = "";
        /// <summary>
        /// The backend uses this flag to choose between an upload task and a review task for a
        /// homework leaf.
        /// </summary>
        public bool HMIsUploadable { get; set; }
        public bool HMIsUploaded { get; set; }
        public string HMUploadText { get; set; } = "";
        public string HMUploadFileName { get; set; } = "";
        public string HMUploadFileSize { get; set; } = "";
        public string HMUploadFileUrl { get; set; } = "";
        public string HMEvalScore { get; set; } = "";
        public string HMEvalText { get; set; } = "";
        /// <summary>
        /// This is derived rather than read: it is true only when an evaluation URL is given and
        /// that file exists.
        /// </summary>
        public bool HMEvalFileExist { get; set; }
        public string HMEvalFileName { get; set; } = "";
        public string HMEvalFileUrl { get; set; } = "";
    }
}
