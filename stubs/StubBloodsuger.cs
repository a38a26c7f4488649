// Stand-in for the course site's server and the client engine behind IBloodsuger, which can't be
// had here. The folder site/ plays the server: course.xml lists the items and their details,
// files/ and uploads/ hold their files. Downloads go to a local folder; flags and submissions are
// written back to course.xml.
namespace Belnolia.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Xml.Linq;
    using Belnolia.Interface;
    using Belnolia.Interface.Bloodsuger;

    public class StubBloodsuger : IBloodsuger, IBSNodeFactory
    {
        private string m_serverDir;
        private string m_downloadDir;
        private XDocument m_data;
        private List<TBSNode> m_nodes = new List<TBSNode>();
        private Dictionary<TBSNode, XElement> m_items = new Dictionary<TBSNode, XElement>();

        public StubBloodsuger(string serverDir, string downloadDir)
        {
            m_serverDir = serverDir;
            m_downloadDir = downloadDir;
            Directory.CreateDirectory(downloadDir);
            m_data = XDocument.Load(Path.Combine(serverDir, "course.xml"));
            foreach (XElement item in m_data.Root.Elements("item"))
            {
                TBSNode node = new TBSNode();
                node.Name = (string)item.Attribute("name");
                node.UnreadCount = (bool)item.Attribute("unread") ? 1 : 0;
                node.IsImportant = (bool)item.Attribute("important");
                BSDetailObject detail = this.Detail(item);
                if (detail.Type == BSObjectType.NOTICE)
                    node.LeafType = BSLeafNodeType.kNewsPage;
                else if (detail.Type == BSObjectType.CWARE)
                    node.LeafType = BSLeafNodeType.kCoursePage;
                else
                    node.LeafType = detail.HMIsUploadable ? BSLeafNodeType.kLeafUploadTask : BSLeafNodeType.kLeafReviewTask;
                m_nodes.Add(node);
                m_items.Add(node, item);
            }
        }

        public IList<TBSNode> Items
        {
            get
            {
                return m_nodes;
            }
        }

        public IBSNodeFactory Factory
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The item's state from its local copy, then its view refreshed.
        /// </summary>
        public void QueryNode(TBSNode node)
        {
            BSDetailObject detail = this.Detail(m_items[node]);
            string local = this.LocalPath(detail);
            if (this.FileUrl(detail) == string.Empty)
                node.State = BSNodeState.kNormal;
            else if (!File.Exists(local))
                node.State = BSNodeState.kLocalMissing;
            else if (File.GetLastWriteTimeUtc(this.ServerPath(this.FileUrl(detail))) > File.GetLastWriteTimeUtc(local))
                node.State = BSNodeState.kLocalExpired;
            else
                node.State = BSNodeState.kNormal;
            node.Node.VRefresh();
        }

        public BooleanArgs<BSDetailObject> ClGetCourseNodeDetail(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            XElement item = this.Find(node);
            if (item == null)
            {
                return new BooleanArgs<BSDetailObject>(false, null);
            }
            return new BooleanArgs<BSDetailObject>(true, this.Detail(item));
        }

        public BooleanArgs<BSUpdateInfo> ClDownloadCourse(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            XElement item = this.Find(node);
            BSDetailObject detail = item == null ? null : this.Detail(item);
            if (detail == null || this.FileUrl(detail) == string.Empty)
            {
                return new BooleanArgs<BSUpdateInfo>(false, null);
            }
            string server = this.ServerPath(this.FileUrl(detail));
            string local = this.LocalPath(detail);
            using (FileStream source = File.OpenRead(server))
            using (FileStream target = File.Create(local))
            {
                byte[] buffer = new byte[4096];
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    target.Write(buffer, 0, count);
                }
            }
            if (e.Cancel)
            {
                File.Delete(local);
                return null;
            }
            File.SetLastWriteTimeUtc(local, File.GetLastWriteTimeUtc(server));
            node.State = BSNodeState.kNormal;
            return new BooleanArgs<BSUpdateInfo>(true, new BSUpdateInfo());
        }

        public BooleanArgs<string> ClExternOpenLocalFile(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            XElement item = this.Find(node);
            string local = item == null ? string.Empty : this.LocalPath(this.Detail(item));
            if (!File.Exists(local))
            {
                return new BooleanArgs<string>(false, local);
            }
            Process.Start(local);
            return new BooleanArgs<string>(true, local);
        }

        public BooleanArgs<string> ClSaveAsFile(string url, string savePath, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (url == null || !File.Exists(this.ServerPath(url)))
            {
                return new BooleanArgs<string>(false, "服务器上没有文件：" + url);
            }
            try
            {
                File.Copy(this.ServerPath(url), savePath, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new BooleanArgs<string>(false, savePath + "：" + ex.Message);
            }
            return new BooleanArgs<string>(true, "已保存：" + savePath);
        }

        public BooleanArgs<string> ClUploadHomework(TBSNode node, string text, string filePath, BackgroundWorker worker, DoWorkEventArgs e)
        {
            XElement item = this.Find(node);
            if (item == null)
            {
                return new BooleanArgs<string>(false, "没有这项作业");
            }
            string name = filePath == string.Empty ? string.Empty : Path.GetFileName(filePath);
            string url = name == string.Empty ? string.Empty : "uploads/" + name;
            try
            {
                if (url != string.Empty)
                {
                    Directory.CreateDirectory(this.ServerPath("uploads"));
                    File.Copy(filePath, this.ServerPath(url), true);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new BooleanArgs<string>(false, ex.Message);
            }
            lock (m_data)
            {
                item.SetElementValue("HMUploadText", text);
                item.SetElementValue("HMUploadFileName", name);
                item.SetElementValue("HMUploadFileUrl", url);
                item.SetElementValue("HMIsUploaded", true);
                m_data.Save(Path.Combine(m_serverDir, "course.xml"));
            }
            return new BooleanArgs<string>(true, name);
        }

        public string DcGetCourseSummary(TBSNode node)
        {
            BSDetailObject detail = this.Detail(m_items[node]);
            if (detail.Type == BSObjectType.NOTICE)
                return detail.NoticeHeader;
            if (detail.Type == BSObjectType.CWARE)
                return detail.CWTitle + "\n" + detail.CWFileName;
            return detail.HMTitle + "\n截止日期：" + detail.HMDueDate;
        }

        public void DcMarkRead(TBSNode node, bool unread)
        {
            node.UnreadCount = unread ? 1 : 0;
            this.SetFlag(node, "unread", unread);
        }

        public void DcIgnoreNotice(TBSNode node, bool ignore)
        {
            node.IsImportant = !ignore;
            this.SetFlag(node, "important", !ignore);
        }

        public void DcSetCourseSynchronizable(TBSNode node, bool synchronizable)
        {
            this.SetFlag(node, "synchronizable", synchronizable);
        }

        public void DcSetCourseNoticable(TBSNode node, bool noticable)
        {
            this.SetFlag(node, "noticable", noticable);
        }

        private void SetFlag(TBSNode node, string name, bool value)
        {
            lock (m_data)
            {
                m_items[node].SetAttributeValue(name, value);
                m_data.Save(Path.Combine(m_serverDir, "course.xml"));
            }
        }

        private XElement Find(TBSNode node)
        {
            XElement item = null;
            if (node != null)
            {
                m_items.TryGetValue(node, out item);
            }
            return item;
        }

        /// <summary>
        /// The item's detail: each child element of the item sets the property of its name; sizes
        /// and whether the comment file exists come from the server's files.
        /// </summary>
        private BSDetailObject Detail(XElement item)
        {
            BSDetailObject detail = new BSDetailObject();
            lock (m_data)
            {
                foreach (XElement field in item.Elements())
                {
                    PropertyInfo property = typeof(BSDetailObject).GetProperty(field.Name.LocalName);
                    property.SetValue(detail, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, field.Value)
                        : Convert.ChangeType(field.Value, property.PropertyType));
                }
            }
            detail.CWFileSize = this.SizeOf(detail.CWFileUrl);
            detail.HMUploadFileSize = this.SizeOf(detail.HMUploadFileUrl);
            detail.HMEvalFileExist = detail.HMEvalFileUrl != string.Empty && File.Exists(this.ServerPath(detail.HMEvalFileUrl));
            return detail;
        }

        private string SizeOf(string url)
        {
            if (url == string.Empty)
            {
                return string.Empty;
            }
            return new FileInfo(this.ServerPath(url)).Length.ToString("N0") + " 字节";
        }

        /// <summary>
        /// A courseware item's file, or a homework's attachment; a notice has none.
        /// </summary>
        private string FileUrl(BSDetailObject detail)
        {
            return detail.Type == BSObjectType.CWARE ? detail.CWFileUrl : detail.HMAttachFileUrl;
        }

        private string ServerPath(string url)
        {
            return Path.Combine(m_serverDir, url);
        }

        private string LocalPath(BSDetailObject detail)
        {
            return Path.Combine(m_downloadDir, Path.GetFileName(this.FileUrl(detail)));
        }
    }
}
