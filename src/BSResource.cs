/*
 * Supplies the status icons of a node as frame arrays for ImageExpender, each frame a PNG loaded
 * by pack URI from the Resources folder of the Belnolia.UI.Bloodsuger assembly. Every property
 * read builds new BitmapImage objects, so a caller that shows one state often can keep the array
 * it got.
 */
using System;
using System.Windows.Media.Imaging;

using Belnolia.UI.Bloodsuger.Util;

namespace Belnolia.UI.Bloodsuger
{
    /// <summary>
    /// The status icons of a node, from the images in Resources/ (blank placeholders).
    /// </summary>
    public static class BSResource
    {
        public static ImageSourceExpender[] StatusOK
        {
            get
            {
                return Frames("StatusOK");
            }
        }

        public static ImageSourceExpender[] StatusMissing
        {
            get
            {
                return Frames("StatusMissing");
            }
        }

        public static ImageSourceExpender[] StatusExpired
        {
            get
            {
                return Frames("StatusExpired");
            }
        }

        public static ImageSourceExpender[] StatusZombie
        {
            get
            {
                return Frames("StatusZombie");
            }
        }

        public static ImageSourceExpender[] StatusBusy
        {
            get
            {
                // Only this state has two frames, so an ImageExpender alternates them on its
                // timer; every other state has a single frame and stays still.
                return Frames("StatusBusy0", "StatusBusy1");
            }
        }

        private static ImageSourceExpender[] Frames(params string[] names)
        {
            ImageSourceExpender[] frames = new ImageSourceExpender[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // The URI names the assembly, so it resolves only while that assembly is loaded
                // and the PNG is built into it as a resource.
                Uri uri = new Uri("pack://application:,,,/Belnolia.UI.Bloodsuger;component/Resources/" + names[i] + ".png");
                frames[i] = new ImageSourceExpender(new BitmapImage(uri), 300);
            }
            return frames;
        }
    }
}
