using Vsip.VSIntegrate;
using Xunit;

namespace VSIntegrate.Tests
{
    [Collection("IDE")]
    public class ModelTreeTests
    {
        [Fact]
        public void WholeModelIsLoadedIntoTheTree()
        {
            using (var session = new Session())
            {
                EATreeNode customer = session.Node("Customer");
                Assert.Equal(EATreeNode.EnumNodeType.ntClassNode, customer.EANodeType);
                Assert.Equal("Shop", customer.Parent.Text);
            }
        }
    }
}
