/*
 * Tests MainForm as the server window: opened with a project it serves clients on ports 808 and
 * 809 and shows the library tree, and closing it frees both ports. Without a project, or with one
 * that cannot be parsed, no port listens and the list box holds entries. Find searches the control
 * tree, and Listening probes a port with a TCP connect.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using BraviMex;
using NorleRel.CLServer;
using NorleRel.Designer.Views;
using NorleRel.Designer.Views.ProjectNodes;
using Xunit;

namespace NorleRel.Tests
{
    public class MainFormTests
    {
        static T Find<T>(Control parent) where T : Control
        {
            // Direct children of type T come first, then each child's subtree in order; null when
            // nothing matches.
            return parent.Controls.OfType<T>().Concat(parent.Controls.Cast<Control>().Select(Find<T>)).FirstOrDefault(c => c != null);
        }

        static bool Listening(int port)
        {
            try
            {
                // A completed connect means a listener exists; a refused one raises
                // SocketException.
                using (new TcpClient("localhost", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ServerRunsTheProjectServesClientsAndShowsTheTree()
        {
            var form = new MainForm(TestProject.Write());
            form.Show();
            try
            {
                Assert.Equal("NorleRel.Net服务端", form.Text);
                var client = TestProject.Client<IDataReceiverService>(808, "DataReceiverService");
                Assert.True(client.Login("admin", "admin"));

                // The tree's only node is the project's Pump library entry.
                TreeNode node = Assert.Single(Find<ProjectTreeView>(form).Nodes.Cast<TreeNode>());
                Assert.Equal("Pump", node.Text);
                Assert.Equal(2, node.ImageIndex);
                var entity = Assert.IsAssignableFrom<BaseEntityNode>(node.Tag);
                Assert.False(entity.CanRename);
                Assert.False(entity.CanRemove);
            }
            finally
            {
                form.Close();
            }
            // Checked after Close, so the ports must be released once the form closes.
            Assert.False(Listening(808));
            Assert.False(Listening(809));
        }

        [Fact]
        public void NoProjectOrAnUnreadableOneOpensNoService()
        {
            // Broken.csa holds an unclosed root element, so it cannot be parsed as XML.
            string broken = Path.Combine(Path.GetDirectoryName(TestProject.Write()), "Broken.csa");
            File.WriteAllText(broken, "<project>");
            foreach (var form in new[] { new MainForm(), new MainForm(broken) })
            {
                form.Show();
                Assert.False(Listening(808));
                Assert.False(Listening(809));
                Assert.NotEmpty(Find<ListBox>(form).Items);
                form.Close();
            }
        }
    }
}
