/*
 * Checks that Serialization.Deserialize skips the unknown Color element when its flag is false and
 * throws InvalidOperationException when the flag is true.
 */
using System;
using System.Linq;
using System.Text;
using Vector.HardwareConfigurator.Model;
using Xunit;

namespace MigrationWizard.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void Deserialize_SkipsUnknownNodes_UnlessToldToFailOnThem()
        {
            // NetworkName is a known node and Color is not, so Color alone decides between
            // skipping and failing.
            var xml = Encoding.UTF8.GetBytes("<HardwareConfiguration><Configurations><AbstractEthernetConfiguration><NetworkName>A</NetworkName><Color>red</Color>"
                                             + "</AbstractEthernetConfiguration></Configurations></HardwareConfiguration>");

            Assert.Equal("A", Serialization.Deserialize(xml, false).AbstractEthernetConfigurations.Single().NetworkName);
            Assert.Throws<InvalidOperationException>(() => Serialization.Deserialize(xml, true));
        }
    }
}
