/*
 * Serializes one message per case with a DataContractSerializer set up like WCF's for that
 * operation, then compares the copy with the original by reflection. Messages supplies each case
 * as a contract type, an operation name and a message. The test finds the parameter or return type
 * the message belongs to, collects the operation's known types from its ContractDescription,
 * writes and reads the message in memory, and hands both objects to AssertSameValues. The cases
 * put derived types behind base-typed members and lists, so a known type missing from the
 * description makes serialization throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.MailValidation.Extensibility;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Application;
using Brarebex.EvdaDor.WebServices.Proxy;
using Brarebex.EvdaDor.WebServices.Rules;
using Brarebex.Net;
using Xunit;

namespace Security.Tests.DataContracts
{
    /// <summary>
    /// A request or response of an operation of 009's service contracts goes through the DataContractSerializer
    /// that WCF builds for it: declared (base) type, known types from the operation's description
    /// (KnownTypesManager through [ServiceKnownType]), and comes back with the same runtime types and values.
    /// </summary>
    public class KnownTypesRoundTripTests
    {
        /// <summary>
        /// Each yielded array fills the theory's three parameters in order.
        /// </summary>
        public static IEnumerable<object[]> Messages()
        {
            // Covers a base-typed list of dispatchers holding two subclasses, as well as an
            // IPAddress, a NetworkCredential and a certificate entry.
            var smtp = new SmtpSendConnector
            {
                Id = "c1", Name = "Partner", Cost = 5, IsLocalDelivery = true,
                LocalIPAddressBinding = IPAddress.Parse("10.0.0.7"),
                Namespaces = new List<ConnectorNamespace> { ConnectorNamespace.Parse("*:example.org") },
                HeaderMatches = new HeaderMatches { Matches = new List<HeaderMatch> { new HeaderMatch { HeaderName = "X-Route", Value = "a" } } },
                AssociatedGatewayRoles = new List<string> { "gw1" },
                Dispatchers = new List<SmtpDispatcherConfiguration>
                {
                    new DnsDispatcherConfiguration { ConnectionSecurity = ConnectionSecurity.MandatoryStartTls },
                    new SmarthostDispatcherConfiguration
                    {
                        Smarthost = "relay.example.org", Port = 587,
                        Authentication = new NetworkCredential("u", "p"),
                        TlsCertificate = new SerializedKeyEntry { Thumbprint = "AB12", Key = new byte[] { 1, 2 }, LoadResult = CertificateLoadResult.Loaded },
                    },
                },
            };
            // A List<SendConnector> holding an SmtpSendConnector and a DoiSendConnector, both
            // assignable to the declared element type.
            yield return new object[] { typeof(IConfigurationController), "GetOutboundSendConnectors", new List<SendConnector> { smtp, new DoiSendConnector { Name = "Doi" } } };

            var rule = new Rule(3)
            {
                Id = Guid.NewGuid(), Active = true, FriendlyName = "Inbound", PolicyFailureHandling = PolicyFailureHandling.Quarantine,
                Validation = new RuleAction(7, MailProcessingType.Reject, new[] { new FilterReference("spam") }, new[] { new ActionReference("tag", false) }),
                IPFilter = new IPFilter(new[] { Subnet.Parse("192.168.0.0/16"), Subnet.Parse("2001:db8::/32") }),
                AddressFilter = new AddressFilter(AddressFilterType.External, AddressFilterType.Listed, new[]
                {
                    new AddressFilterEntry { Sender = new AddresseeFilterEntry("*", "example.org"), Recipient = new AddresseeFilterEntry("bob", "*") },
                }),
            };
            // Sent as the argument of AddOrUpdateRule, so the declared type comes from its
            // parameter.
            yield return new object[] { typeof(IConfigurationController), "AddOrUpdateRule", rule };

            // A scoped response with a success entry for gw1, whose result is
            // GatewayRoleLoggingSettings behind LoggingSettings, and an error entry for gw2.
            var logging = new ScopedResponse<LoggingSettings>();
            logging.Entries.Add(new ScopedResponseEntry<LoggingSettings>
            {
                GatewayRole = "gw1",
                Result = new GatewayRoleLoggingSettings
                {
                    DebugDropPath = @"C:\Drop", AutoDisableTime = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc),
                    Categories = new List<CategorySetting> { new CategorySetting("Smtp", true) },
                },
            });
            logging.Errors.Add(new ScopedResponseEntry<ExceptionDescription> { GatewayRole = "gw2", Result = new ExceptionDescription(new InvalidOperationException("down")) });
            yield return new object[] { typeof(ITroubleshootingController), "GetLoggingSettings", logging };

            // RoleConnections mixes two RoleConnection subclasses.
            var environment = new EnvironmentInfo
            {
                OwnedDomains = new List<string> { "example.org" },
                RoleConnections = new List<RoleConnection> { new ServiceRoleConnection { Id = "gw1", SmtpHostName = "mx.example.org" }, new WebRoleConnection { Name = "web" } },
            };
            yield return new object[] { typeof(IMonitoringController), "GetEnvironmentInfo", environment };

            // A scoped request whose Categories combine two flags.
            var mailsOnHold = new ScopedRequest<MailsOnHoldFilter>
            {
                GatewayRoles = new List<string> { "gw1" },
                Request = new MailsOnHoldFilter { SubjectFilter = "invoice", Categories = FailedMailProcessCategories.WaitingForEncryptionKey | FailedMailProcessCategories.AttachmentManager, RowCount = 20 },
            };
            yield return new object[] { typeof(IMonitoringController), "GetMailsOnHold", mailsOnHold };
        }

        [Theory]
        [MemberData(nameof(Messages))]
        public void OperationMessageSurvivesDataContractSerializerWithKnownTypes(Type contract, string operation, object message)
        {
            // GetMethod looks up by name alone, so an overloaded operation name would make it
            // throw AmbiguousMatchException.
            MethodInfo method = contract.GetMethod(operation);
            // Parameters are tried before the return type, and the first type the message is an
            // instance of becomes the serializer's root type; if nothing matches, First throws.
            Type declaredType = method.GetParameters().Select(p => p.ParameterType).Concat(new[] { method.ReturnType }).First(t => t.IsInstanceOfType(message));
            // Known types are passed as WCF does, so derived runtime types are written with their
            // type information.
            var serializer = new DataContractSerializer(declaredType, GetOperationKnownTypes(contract, operation));

            var stream = new MemoryStream();
            serializer.WriteObject(stream, message);
            // Rewinds so ReadObject starts at the written XML.
            stream.Position = 0;
            object copy = serializer.ReadObject(stream);

            AssertSameValues(message, copy, declaredType.Name);
        }

        /// <summary>
        /// The known types of an operation as WCF collects them.
        /// </summary>
        private static IEnumerable<Type> GetOperationKnownTypes(Type contract, string operation)
        {
            // GetContract reads the contract's attributes; Single throws when the name is missing
            // or appears more than once.
            return ContractDescription.GetContract(contract).Operations.Single(op => op.Name == operation).KnownTypes;
        }

        /// <summary>
        /// Compares runtime types (a list declared as an interface may come back as an array) and public property values,
        /// member by member and element by element.
        /// </summary>
        private static void AssertSameValues(object expected, object actual, string path)
        {
            // Both values null passes; only one null fails, with the path naming the member.
            if (expected == null)
            {
                Assert.True(actual == null, path + " should be null");
                return;
            }

            Assert.True(actual != null, path + " is null");
            Type type = expected.GetType();
            // A list may come back as another IList type, so only lists are excused from the exact
            // type check.
            Assert.True(type == actual.GetType() || expected is IList, $"{path}: {actual.GetType()} instead of {type}");
            // && binds tighter than ||, so System types that are not sequences, such as IPAddress,
            // DateTime or Guid, are compared with Equals like primitives, enums and strings.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Namespace.StartsWith("System", StringComparison.Ordinal) && !(expected is IEnumerable))
            {
                Assert.True(Equals(expected, actual), $"{path}: {actual} instead of {expected}");
            }
            else if (expected is IEnumerable sequence)
            {
                // Both sequences are materialized so their lengths and items can be compared by
                // index.
                object[] expectedItems = sequence.Cast<object>().ToArray(), actualItems = ((IEnumerable)actual).Cast<object>().ToArray();
                Assert.True(expectedItems.Length == actualItems.Length, $"{path}: {actualItems.Length} items instead of {expectedItems.Length}");
                for (int i = 0; i < expectedItems.Length; i++)
                {
                    AssertSameValues(expectedItems[i], actualItems[i], $"{path}[{i}]");
                }
            }
            else
            {
                // Every public readable property without index parameters is compared recursively,
                // and the path grows by member name and index, for example ending in
                // .Entries[0].Result.
                foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    AssertSameValues(property.GetValue(expected), property.GetValue(actual), path + "." + property.Name);
                }
            }
        }
    }
}
