/*
 * Plays a list of ImageSourceExpender frames as the Source of an Image, driven by one
 * DispatcherTimer that ticks on the UI thread. Setting Image stops the timer, resets to frame 0
 * and shows that frame. The timer runs only for two or more frames: each tick stops it, moves to
 * the next frame with wraparound and restarts it with that frame's delay.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Belnolia.UI.Bloodsuger.Util
{
    /// <summary>
    /// An image that plays a sequence of frames, each for its DelayTime in milliseconds; a
    /// single frame just stays.
    /// </summary>
    public class ImageExpender : System.Windows.Controls.Image
    {
        private IList<ImageSourceExpender> m_frames = null;
        private int mi_frame = 0;
        private DispatcherTimer m_timer;

        public ImageExpender()
        {
            m_timer = new DispatcherTimer();
            m_timer.Tick += Timer_Tick;
        }

        public IList<ImageSourceExpender> Image
        {
            get
            {
                return m_frames;
            }
            set
            {
                // Stopping first keeps a pending tick from applying the old index to the new list.
                m_timer.Stop();
                m_frames = value;
                mi_frame = 0;
                this.ShowFrame();
            }
        }

        private void ShowFrame()
        {
            // A null or empty list clears the picture and leaves the timer stopped.
            if (m_frames == null || m_frames.Count == 0)
            {
                this.Source = null;
                return;
            }
            this.Source = m_frames[mi_frame].Source;
            if (m_frames.Count > 1)
            {
                // The interval is reset for each frame, so frames can have different delays.
                m_timer.Interval = TimeSpan.FromMilliseconds(m_frames[mi_frame].DelayTime);
                m_timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_timer.Stop();
            // With two frames, index 1 advances to (1 + 1) % 2 = 0, back to the first frame.
            mi_frame = (mi_frame + 1) % m_frames.Count;
            this.ShowFrame();
        }
    }
}
