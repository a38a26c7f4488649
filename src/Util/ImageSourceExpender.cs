/*
 * Pairs an image source with an integer delay time; both are set by the constructor and stay
 * writable afterwards.
 */
using System.Windows.Media;

namespace Belnolia.UI.Bloodsuger.Util
{
    public class ImageSourceExpender
    {
        public int DelayTime { get; set; }
        public ImageSource Source { get; set; }

        public ImageSourceExpender(ImageSource source, int delayTime)
        {
            Source = source;
            DelayTime = delayTime;
        }
    }
}
