/*
 * Loads a project XML file by its full path, indexes its library entries by name, and checks user
 * names and passwords against the users section.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace NorleRel.Common
{
    /// <summary>
    /// 项目文件(.csa): 用户, 测点, 图库, 归档设置
    /// </summary>
    public class Project
    {
        public Project(string fileName)
        {
            // A relative name resolves against the current directory, and Folder is derived from
            // this full path.
            FileName = Path.GetFullPath(fileName);
            Document = XDocument.Load(FileName);
            LibrarySchemas = new Dictionary<string, string>();
            // Uses indexer assignment, so a repeated name keeps the last file; a library without a
            // name throws.
            foreach (XElement e in Document.Root.Elements("library"))
                LibrarySchemas[(string)e.Attribute("name")] = (string)e.Attribute("file");
        }

        public string FileName { get; private set; }

        /// <summary>
        /// 项目所在目录
        /// </summary>
        public string Folder
        {
            get { return Path.GetDirectoryName(FileName); }
        }

        public XDocument Document { get; private set; }

        /// <summary>
        /// 图库: 名称 -> 文件
        /// </summary>
        public Dictionary<string, string> LibrarySchemas { get; private set; }

        /// <summary>
        /// 用户名和密码正确时返回用户等级, 否则返回 0
        /// </summary>
        public int CheckUserLevel(string user, string pwd)
        {
            // The first user matching both name and password decides the result; a match without a
            // level attribute throws.
            foreach (XElement u in Document.Root.Elements("users").Elements("user"))
            {
                if ((string)u.Attribute("name") == user && (string)u.Attribute("password") == pwd)
                    return (int)u.Attribute("level");
            }
            return 0;
        }
    }
}
