/*
 * Checks node lookups against the registry: the sky-node list, a node's URL and its resource
 * record, and the exact messages raised for a name the registry does not know.
 */
using System;
using System.Data;
using NUnit.Framework;

using net.taltaza.Registry;

namespace net.taltaza {
    /// <summary>Needs the site running with the registry stand-in (stubs/registry) at REG_0.</summary>
    [TestFixture]
    public class RegistryToolsTests {
        [Test]
        public void SkyNodesAnswerFromTheRegistry() {
            DataTable nodes = RegistryTools.DSListSkyNodes().Tables[0];
            Assert.AreEqual(3, nodes.Rows.Count);
            Assert.AreEqual("IRSKY", nodes.Rows[0]["ShortName"]);
            Assert.AreEqual("RADIOSKY", nodes.Rows[2]["ShortName"]);

            Assert.AreEqual("http://127.0.0.1:8080/nodes/optsky/skynode.asmx", RegistryTools.GetURLForNode("OPTSKY"));
            // The lower-case name still finds the IRSKY record, so lookup ignores case.
            SimpleResource node = RegistryTools.GetNode("irsky");
            Assert.AreEqual("Infrared sky survey node", node.Title);
            Assert.AreEqual(20000, node.MaxRecords);
        }

        [Test]
        public void UnknownNodeFails() {
            // Both lookups throw exactly Exception, with a message naming the node as it was
            // given.
            Assert.AreEqual("Could not fetch 'NOSUCH' info from registry.",
                Assert.Throws<Exception>(delegate { RegistryTools.GetNode("NOSUCH"); }).Message);
            Assert.AreEqual("Could not find url for node NOSUCH",
                Assert.Throws<Exception>(delegate { RegistryTools.GetURLForNode("NOSUCH"); }).Message);
        }
    }
}
