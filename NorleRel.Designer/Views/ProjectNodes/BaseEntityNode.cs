/*
 * Base for project tree entries: holds an entity's type, name and file and turns them into a tree
 * node. CreateTreeNode keys nodes by file name in a map the caller passes in. Entries that share a
 * file therefore share one node, whose text, image and tag come from the last entry.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NorleRel.Designer.Model;

namespace NorleRel.Designer.Views.ProjectNodes
{
    /// <summary>
    /// 项目树中的实体项
    /// </summary>
    public abstract class BaseEntityNode
    {
        protected BaseEntityNode(ProjectEntityType type, string entityName, string fileName)
        {
            EntityType = type;
            EntityName = entityName;
            FileName = fileName;
        }

        public ProjectEntityType EntityType { get; private set; }

        public string EntityName { get; private set; }

        public string FileName { get; private set; }

        public abstract int ImageIndex { get; }

        /// <summary>
        /// 以实体名称添加树节点, existingNodesMap 中已有同一文件的节点时重用该节点
        /// </summary>
        public virtual TreeNode CreateTreeNode(
            TreeNodeCollection nodes,
            Dictionary<string, TreeNode> existingNodesMap)
        {
            TreeNode node;
            if (!existingNodesMap.TryGetValue(FileName, out node))
            {
                node = new TreeNode();
                existingNodesMap[FileName] = node;
            }
            node.Text = EntityName;
            // Uses the same image whether the node is selected or not.
            node.ImageIndex = node.SelectedImageIndex = ImageIndex;
            // Tag holds the entity, so it can be read back from the node.
            node.Tag = this;
            nodes.Add(node);
            return node;
        }

        public virtual bool CanRename
        {
            get { return true; }
        }

        public virtual bool CanRemove
        {
            get { return true; }
        }
    }
}
