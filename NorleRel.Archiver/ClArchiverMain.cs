/*
 * Runs column-store archiving from the project's clarchiver element. Load fills its own static
 * slot, and Start opens a ClDbWriter and starts a one-second thread-pool timer. On each tick the
 * writer writes every rule whose interval divides the elapsed second count. Stop disposes the
 * timer and closes the writer, and both the tick and Stop lock the same object, so a tick never
 * runs while the writer is being closed.
 */
using System.Threading;
using System.Xml.Linq;
using NorleRel.Common;

namespace NorleRel.Archiver
{
    /// <summary>
    /// 通用(列式)归档: 项目的 clarchiver 设置, 按规则间隔写入 ClDbWriter
    /// </summary>
    public class ClArchiverMain : ArchiverMain
    {
        static ClArchiverMain current;

        ClDbWriter writer;
        Timer timer;
        /// <summary>
        /// Counts ticks since Start; with Interval 5, a rule is written at seconds 5, 10, 15 and so
        /// on.
        /// </summary>
        int seconds;

        ClArchiverMain(XElement clarchiver, string dataDirectory)
            : base(clarchiver, dataDirectory)
        {
        }

        public static new ClArchiverMain Current
        {
            get { return current; }
        }

        /// <summary>
        /// 从项目的 clarchiver 元素加载
        /// </summary>
        public static new void Load(Project project)
        {
            current = new ClArchiverMain(project.Document.Root.Element("clarchiver"), project.Folder);
        }

        /// <summary>
        /// 启用归档时打开数据库, 每秒检查一次, 各规则每 Interval 秒写一行
        /// </summary>
        public void Start()
        {
            // With archiving disabled, no writer or timer is created, so no ticks happen and Stop
            // has nothing to release.
            if (!DatabaseSettings.EnableArchiving)
                return;
            writer = new ClDbWriter(ChannelsSettings);
            // The timer starts only after the database has opened, and its first tick comes one
            // second after Start.
            if (writer.Open())
                timer = new Timer(OnTimer, null, 1000, 1000);
        }

        void OnTimer(object state)
        {
            lock (this)
            {
                // A tick queued before Stop took the lock finds the writer null and does nothing.
                if (writer == null)
                    return;
                seconds++;
                foreach (Rule rule in ChannelsSettings.Rules)
                {
                    if (seconds % rule.Interval == 0)
                        writer.WriteChannels(rule);
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
        }
    }
}
