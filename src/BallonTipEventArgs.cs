/*
 * Carries the title, content, detail text and success flag of one balloon-tip notification.
 */
namespace Belnolia.UI.Bloodsuger
{
    using System;

    public class BallonTipEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public bool Success { get; set; }
        public string Detail { get; set; }
    }
}
