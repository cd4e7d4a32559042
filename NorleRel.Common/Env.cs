/*
 * Holds the running environment. Load reads a project file, builds its channels and stores the
 * result in one static slot, which Instance and Current both return. Mode starts as Stop, and only
 * Run and Stop change it. GetChannel looks channels up by full id.
 */
using System;
using NorleRel.Interfaces;

namespace NorleRel.Common
{
    /// <summary>
    /// 运行模式
    /// </summary>
    public enum EnvMode
    {
        Stop,
        Run,
        /// <summary>
        /// Has the same value as Stop, so Mode cannot tell design from stopped.
        /// </summary>
        WinForm_Design = Stop,
    }

    /// <summary>
    /// 运行环境: 当前项目及其测点
    /// </summary>
    public class Env
    {
        static Env instance;

        Env(Project project)
        {
            Project = project;
            CommunicationPlugins = new CommunicationPlugins(project.Document.Root.Element("channels"));
        }

        /// <summary>
        /// 加载项目文件并作为当前环境
        /// </summary>
        public static Env Load(string projectFile)
        {
            // Each Load replaces the previous environment for all callers.
            instance = new Env(new Project(projectFile));
            return instance;
        }

        /// <summary>
        /// 未加载项目时为 null
        /// </summary>
        public static Env Instance
        {
            get { return instance; }
        }

        public static Env Current
        {
            get { return instance; }
        }

        public Project Project { get; private set; }

        public CommunicationPlugins CommunicationPlugins { get; private set; }

        public Logger Logger
        {
            get { return Logger.Default; }
        }

        public EnvMode Mode { get; private set; }

        public bool IsRuning
        {
            get { return Mode == EnvMode.Run; }
        }

        /// <summary>
        /// 设计器提供的测点选择编辑器类型
        /// </summary>
        public Type ChannelSelectEditorType { get; set; }

        /// <summary>
        /// 设计器提供的画刷编辑器类型
        /// </summary>
        public Type BrushEditorType { get; set; }

        /// <summary>
        /// 按 "PluginId.Name" 取测点, 不存在时返回 null
        /// </summary>
        public IChannel GetChannel(string fullId)
        {
            // A linear search: the first channel with that full id wins, and null means there is
            // none.
            return Array.Find(CommunicationPlugins.ChannelArray, c => c.FullId == fullId);
        }

        public void Run()
        {
            Mode = EnvMode.Run;
        }

        public void Stop()
        {
            Mode = EnvMode.Stop;
        }
    }
}
