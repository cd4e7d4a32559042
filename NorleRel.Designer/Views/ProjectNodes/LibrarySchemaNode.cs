/*
 * Models a library schema entry as a tree node: it passes the LibrarySchema entity type to the
 * base node, fixes its image index, and forbids renaming and removal, leaving tree-node building
 * to the base class.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NorleRel.Common;
using NorleRel.Designer.Model;
 
namespace NorleRel.Designer.Views.ProjectNodes
{
    internal class LibrarySchemaNode : BaseEntityNode
    {
        public LibrarySchemaNode(string entityName, string fileName)
            : base(ProjectEntityType.LibrarySchema, entityName, fileName)
        {
        }
 
        public override int ImageIndex
        {
            // A constant 2, whatever the entity or file name.
            get { return 2; }
        }
 
        public override TreeNode CreateTreeNode(
            TreeNodeCollection nodes,
            Dictionary<string, TreeNode> existingNodesMap)
        {
            // Adds no behaviour of its own; both arguments go straight to the base implementation.
            return base.CreateTreeNode(nodes, existingNodesMap);
        }
 
        public override bool CanRename
        {
            // Always false, so a library schema node can never be renamed.
            get { return false; }
        }
 
        public override bool CanRemove
        {
            // Always false, so a library schema node can never be removed.
            get { return false; }
        }
    }
}
