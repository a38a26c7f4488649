/*
 * Builds a two-column window: the left column scrolls a BSTreeCtrl with one BSLeafCtrl per item of
 * a StubBloodsuger, which reads the site folder next to the executable, and the right column is an
 * empty grid handed to BSNodeUtil. Once the window first renders, every item is queried so its
 * leaf can show its state. Tray balloons come from the NotifyIconBullbonShow event of BSNodeUtil,
 * and clicking a balloon opens a message box with the detail kept from the latest balloon.
 */
namespace Belnolia.Example
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Belnolia.Interface.Bloodsuger;
    using Belnolia.Stubs;
    using Belnolia.UI.Bloodsuger;
    using Belnolia.UI.Bloodsuger.Node;

    /// <summary>
    /// A window with a course tree over the stand-in backend, and a tray icon for its notices.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These fields are static because the static event handlers below share them with Main.
        /// </summary>
        private static StubBloodsuger s_backend;
        private static System.Windows.Forms.NotifyIcon s_notifyIcon;
        /// <summary>
        /// A new balloon overwrites this field, so a click always shows the detail of the most
        /// recent balloon.
        /// </summary>
        private static string s_balloonDetail;

        /// <summary>
        /// Both the WPF Application and the WinForms tray icon and dialogs need an STA thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The constructor creates the downloads folder and loads site/course.xml, so a missing
            // file stops the program here, before any window exists.
            s_backend = new StubBloodsuger(Path.Combine(baseDir, "site"), Path.Combine(baseDir, "downloads"));

            Application app = new Application();
            Window window = new Window();
            window.Title = "Belnolia";
            window.Width = 720;
            window.Height = 520;
            Grid layout = new Grid();
            // Two columns with default star widths split the window evenly between the tree and
            // the report grid.
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            BSTreeCtrl tree = new BSTreeCtrl();
            ScrollViewer treeScroll = new ScrollViewer();
            treeScroll.Content = tree;
            Grid reportGrid = new Grid();
            Grid.SetColumn(reportGrid, 1);
            layout.Children.Add(treeScroll);
            layout.Children.Add(reportGrid);
            window.Content = layout;

            BSNodeUtil util = new BSNodeUtil(window, s_backend, reportGrid);
            tree.BS = s_backend;
            tree.Util = util;
            foreach (TBSNode item in s_backend.Items)
            {
                BSLeafCtrl leaf = new BSLeafCtrl();
                // InitBSCtrl must run before AddTo, because it sets item.Node to this leaf, and
                // QueryNode later calls VRefresh through item.Node.
                leaf.InitBSCtrl(item, tree);
                leaf.AddTo(tree);
            }
            // Every leaf has loaded once the content is rendered: each then shows its state.
            window.ContentRendered += Window_ContentRendered;

            s_notifyIcon = new System.Windows.Forms.NotifyIcon();
            s_notifyIcon.Icon = SystemIcons.Application;
            s_notifyIcon.Visible = true;
            s_notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;
            util.NotifyIconBullbonShow += Util_NotifyIconBullbonShow;
            window.Closed += Window_Closed;
            app.Run(window);
        }

        static void Window_ContentRendered(object sender, EventArgs e)
        {
            foreach (TBSNode item in s_backend.Items)
            {
                // QueryNode sets item.State from the downloaded copy and then calls
                // item.Node.VRefresh, which is why every item needs a leaf first.
                s_backend.Factory.QueryNode(item);
            }
        }

        static void Util_NotifyIconBullbonShow(object sender, BallonTipEventArgs e)
        {
            s_balloonDetail = e.Detail;
            // The balloon stays up for 5000 ms; a failed operation gets the warning icon instead
            // of the info icon.
            s_notifyIcon.ShowBalloonTip(5000, e.Title, e.Content,
                e.Success ? System.Windows.Forms.ToolTipIcon.Info : System.Windows.Forms.ToolTipIcon.Warning);
        }

        static void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            MessageBox.Show(s_balloonDetail, "Belnolia");
        }

        static void Window_Closed(object sender, EventArgs e)
        {
            // Disposing the icon takes it out of the tray when the window closes.
            s_notifyIcon.Dispose();
        }
    }
}
