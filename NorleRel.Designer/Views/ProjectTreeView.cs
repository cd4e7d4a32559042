/*
 * Fills the tree from a project's library entries, one node per name and file pair, after clearing
 * the old nodes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NorleRel.Common;
using NorleRel.Designer.Views.ProjectNodes;

namespace NorleRel.Designer.Views
{
    /// <summary>
    /// 项目树: 显示项目的图库
    /// </summary>
    public class ProjectTreeView : TreeView
    {
        public void LoadProject(Project project)
        {
            Nodes.Clear();
            // A new map on each load, so nodes are shared only between entries of the same load.
            var map = new Dictionary<string, TreeNode>();
            foreach (KeyValuePair<string, string> schema in project.LibrarySchemas)
                new LibrarySchemaNode(schema.Key, schema.Value).CreateTreeNode(Nodes, map);
        }
    }
}
