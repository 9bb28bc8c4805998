/*
 * Checks two connection-string builders. The first is the Active Directory builder, which must map
 * each keyword to its property and reject bad input. The second is the management service builder,
 * whose port must fall back to 80. Each Active Directory case is parsed, then parsed again from
 * the builder's own ConnectionString, and both results must match. Each management service case
 * also goes out through WriteXml and back into a builder that starts with other values.
 */
using System;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.IntranetServices.Legacy;
using Xunit;

namespace Security.Tests.IntranetServicesLegacy
{
    public class ConnectionStringBuilderTests
    {
        // Each keyword goes to its property, and the builder's own connection string parses back to the same values.
        [Theory]
        [InlineData("Server=dc1.example.org;Username=EXAMPLE\\sync;Password=secret;Protocol=GlobalCatalog", "dc1.example.org", "EXAMPLE\\sync", "secret", false, ActiveDirectoryConnectionProtocol.GlobalCatalog)]
        [InlineData("server=dc2;integrated security=true", "dc2", "", "", true, ActiveDirectoryConnectionProtocol.Ldap)]
        [InlineData("Server=dc3;UseIntegratedSecurity=False;Username=sync;Protocol=Ldap", "dc3", "sync", null, false, ActiveDirectoryConnectionProtocol.Ldap)]
        [InlineData("Username=sync;Password=secret;Integrated Security=True", null, "", "", true, ActiveDirectoryConnectionProtocol.Ldap)]
        [InlineData("", null, "", "", true, ActiveDirectoryConnectionProtocol.Ldap)]
        public void ActiveDirectoryConnectionStringIsParsed(string connectionString, string server, string userName, string password, bool integratedSecurity, ActiveDirectoryConnectionProtocol protocol)
        {
            // For example, "Username=sync;Password=secret;Integrated Security=True" gives "" for
            // both UserName and Password. An empty string gives a null server, integrated security
            // and Ldap.
            var builder = new ActiveDirectoryConnectionStringBuilder(connectionString);
            // Reparsing proves the builder writes out its values in a form that parses back to
            // them.
            var reparsed = new ActiveDirectoryConnectionStringBuilder(builder.ConnectionString);

            foreach (ActiveDirectoryConnectionStringBuilder parsed in new[] { builder, reparsed })
            {
                Assert.Equal(server, parsed.Server);
                Assert.Equal(userName, parsed.UserName);
                Assert.Equal(password, parsed.Password);
                Assert.Equal(integratedSecurity, parsed.UseIntegratedSecurity);
                Assert.Equal(protocol, parsed.Protocol);
            }
        }

        [Theory]
        [InlineData("Server=dc1;Domain=example", typeof(NotSupportedException))]
        [InlineData("Server=dc1;Protocol=Kerberos", typeof(FormatException))]
        [InlineData("Server=dc1;Integrated Security=maybe", typeof(FormatException))]
        [InlineData("Server", typeof(ArgumentException))]
        public void ActiveDirectoryConnectionStringIsRejected(string connectionString, Type exception)
        {
            // Record.Exception returns null when nothing is thrown, so this fails.
            // IsAssignableFrom accepts subclasses of the expected type, such as
            // ArgumentNullException for ArgumentException.
            Assert.IsAssignableFrom(exception, Record.Exception(() => new ActiveDirectoryConnectionStringBuilder(connectionString)));
        }

        // The management service's address: the port is 80 when absent or not a number, whether parsed, set or read back from XML.
        [Theory]
        [InlineData("Server=mgmt.example.org;Port=8081", "mgmt.example.org", 8081)]
        [InlineData("server=mgmt", "mgmt", 80)]
        [InlineData("Server=mgmt;Port=http", "mgmt", 80)]
        [InlineData("", null, 80)]
        public void EvdaDorConnectionStringIsParsed(string connectionString, string server, int port)
        {
            var builder = new EvdaDorConnectionStringBuilder(connectionString);
            Assert.Equal(server, builder.Server);
            // "Port=http" is not a number, so like a missing port it gives 80.
            Assert.Equal(port, builder.Port);

            // Starting from "other" and 443 shows that ReadXml replaces both values, even with a
            // null server.
            var set = new EvdaDorConnectionStringBuilder { Server = "other", Port = 443 };
            var xml = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(xml))
            {
                // WriteXml writes only inside this wrapper element, which the reader then treats
                // as the builder's element.
                writer.WriteStartElement("connection");
                builder.WriteXml(writer);
                writer.WriteEndElement();
            }
            using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml.ToString())))
            {
                // MoveToContent skips the XML declaration so ReadXml starts on the connection
                // element.
                reader.MoveToContent();
                set.ReadXml(reader);
            }
            Assert.Equal(server, set.Server);
            Assert.Equal(port, set.Port);
        }
    }
}
