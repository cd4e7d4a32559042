/*
 * Server main window: a split view with the project tree on the left and a log list on the right,
 * plus a status strip that shows the client count every second. Given a project file, the
 * constructor loads the environment and both archivers, fills the tree, switches the environment
 * to Run, starts column archiving and opens two WCF service hosts. Any failure is logged and
 * everything already started is stopped again. Closing the form stops the status timer, detaches
 * from the shared logger and stops the project.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using BraviMex;
using NorleRel.Archiver;
using NorleRel.CLServer.Properties;
using NorleRel.Common;
using NorleRel.Designer.Views;

namespace NorleRel.CLServer
{
    /// <summary>
    /// 服务端主窗口: 运行项目, 提供远程服务, 显示项目树、日志和客户端数
    /// </summary>
    public class MainForm : Form
    {
        readonly ProjectTreeView projectTree = new ProjectTreeView();
        readonly ListBox logList = new ListBox();
        readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and can set the label directly.
        /// </summary>
        readonly Timer statusTimer = new Timer();
        readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public MainForm()
            : this(null)
        {
        }

        public MainForm(string projectFile)
        {
            Text = Settings.Default.Caption;
            Width = 800;
            Height = 500;
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            projectTree.Dock = DockStyle.Fill;
            logList.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(projectTree);
            split.Panel2.Controls.Add(logList);
            StatusStrip status = new StatusStrip();
            status.Items.Add(statusLabel);
            Controls.Add(split);
            Controls.Add(status);

            // Subscribed before loading, so errors raised while loading reach the list.
            Logger.Default.Logged += OnLogged;
            statusTimer.Interval = 1000;
            statusTimer.Tick += delegate { ShowClientCount(); };
            statusTimer.Start();
            ShowClientCount();

            // Without a project, the form still shows and keeps updating the client count.
            if (projectFile == null)
            {
                AddLog("没有加载项目");
                return;
            }
            try
            {
                Env env = Env.Load(projectFile);
                // Both archivers must load before ClArchiverMain.Current.Start is called below,
                // since Current is null until Load runs.
                ArchiverMain.Load(env.Project);
                ClArchiverMain.Load(env.Project);
                projectTree.LoadProject(env.Project);
                env.Run();
                ClArchiverMain.Current.Start();
                // Hosts go into the list before they are opened, so if Open fails, StopProject can
                // still abort them.
                hosts.Add(new ServiceHost(typeof(DataReceiverService)));
                hosts.Add(new ServiceHost(typeof(NorleRelDatabaseService)));
                foreach (ServiceHost host in hosts)
                    host.Open();
                AddLog("项目已运行: " + env.Project.FileName);
            }
            catch (Exception ex)
            {
                Logger.Default.LogError("CLServer", "加载项目 " + projectFile + " 错误:" + ex.Message);
                StopProject();
            }
        }

        void ShowClientCount()
        {
            statusLabel.Text = "客户端数: " + Class_ClientCount.Count;
        }

        void AddLog(string line)
        {
            logList.Items.Add(line);
        }

        /// <summary>
        /// Log lines can come from the archiver's timer thread, so they are passed to the UI thread
        /// with BeginInvoke, which does not wait.
        /// </summary>
        void OnLogged(string line)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(AddLog), line);
            else
                AddLog(line);
        }

        /// <summary>
        /// Each step checks for null, so this also works after a partial start or with no project
        /// loaded. Abort closes the hosts without waiting for calls in progress.
        /// </summary>
        void StopProject()
        {
            foreach (ServiceHost host in hosts)
                host.Abort();
            hosts.Clear();
            if (ClArchiverMain.Current != null)
                ClArchiverMain.Current.Stop();
            if (Env.Instance != null)
                Env.Current.Stop();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            statusTimer.Stop();
            // Logger.Default is static and would otherwise keep calling this closed form.
            Logger.Default.Logged -= OnLogged;
            StopProject();
            base.OnFormClosed(e);
        }
    }
}
