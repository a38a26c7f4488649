/*
 * Shows and hides a yellow hover-text popup, puts panels returned by an agent into a display grid,
 * passes downloaded nodes to the Bloodsuger factory, and raises balloon-tip notifications as an
 * event. The constructor builds the popup, with a text block as its only child, and keeps the
 * IBloodsuger service and the display grid for later calls. ShowSummary and HideSummary only
 * change that text and the popup's open state, so they can be called any number of times in any
 * order. ShowNotifyIconBullbon packs its four arguments into a BallonTipEventArgs and hands them
 * to whoever subscribed to NotifyIconBullbonShow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Belnolia.Interface;
using Belnolia.Interface.Bloodsuger;
using Belnolia.UI.Bloodsuger.Node;

namespace Belnolia.UI.Bloodsuger
{
    // 摘要:
    //     用于处理Bloodsuger状态的工具。
    public class BSNodeUtil
    {
        private HoverButtonTp mr_tp;
        private Popup m_summaryPopup;
        private TextBlock m_summaryTextBlock;
        private uint opCode_rank;
        private Dictionary<uint, object> opDictionary;
        private Grid m_displayGrid;
        private IBloodsuger mi_bs;

        public object TriButtonTemplate
        {
            // Each read calls getButtonResource on the single HoverButtonTp instance created in
            // the constructor.
            get { return mr_tp.getButtonResource(); }
        }

        // 摘要:
        //     构造 Bloodsuger 状态工具类的新实例。
        //
        // 参数:
        //   mainFace:
        //     主窗口对象。
        //
        //   displayGrid:
        //     展示区域。
        public BSNodeUtil(Window mainFace, IBloodsuger bs, Grid displayGrid)
        {
            // The popup is built once and reused, so showing new text never creates a new popup.
            m_summaryTextBlock = new TextBlock();
            m_summaryTextBlock.Background = Brushes.Yellow;
            m_summaryTextBlock.Foreground = Brushes.Black;
            m_summaryPopup = new Popup();
            m_summaryPopup.PopupAnimation = PopupAnimation.Slide;
            // With Mouse placement the popup appears at the mouse pointer's position at the moment
            // IsOpen becomes true.
            m_summaryPopup.Placement = PlacementMode.Mouse;
            m_summaryPopup.Child = m_summaryTextBlock;
            m_summaryPopup.IsOpen = false;
            opCode_rank = 0;

            opDictionary = new Dictionary<uint, object>();
            MainFace = mainFace;
            mr_tp = new HoverButtonTp();
            mi_bs = bs;
            m_displayGrid = displayGrid;
        }

        // 摘要:
        //     获取或设置主窗口对象。
        public Window MainFace { private get; set; }

        // 摘要:
        //     展示Agent返回的面板。
        internal void ShowAgentReport(Panel panel)
        {
            // Clearing before adding means the grid holds only the latest report panel.
            m_displayGrid.Children.Clear();
            m_displayGrid.Children.Add(panel);
        }

        // 摘要:
        //     展示气泡提示文本。
        internal void ShowSummary(string text)
        {
            m_summaryTextBlock.Text = text;
            m_summaryPopup.IsOpen = true;
        }

        // 摘要:
        //     隐藏气泡提示文本。
        internal void HideSummary()
        {
            m_summaryPopup.IsOpen = false;
        }

        public void InsDisableAbortDownload(TBSNode actor)
        {
        }

        public void InsItemDownloaded(TBSNode actor)
        {
            // The node is passed straight to the factory's QueryNode; nothing is done with any
            // result here.
            mi_bs.Factory.QueryNode(actor);
        }

        public event EventHandler<BallonTipEventArgs> NotifyIconBullbonShow;

        public void ShowNotifyIconBullbon(string title, string content, string detail, bool success)
        {
            BallonTipEventArgs eargs = new BallonTipEventArgs();
            eargs.Title = title;
            eargs.Content = content;
            eargs.Success = success;
            eargs.Detail = detail;
            // The event is raised without a null check, so a handler must be attached before this
            // method is called.
            NotifyIconBullbonShow(this, eargs);
        }
    }
}
