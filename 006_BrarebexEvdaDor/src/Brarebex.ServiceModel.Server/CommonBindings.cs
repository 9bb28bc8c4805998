using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

using JetBrains.Annotations;

namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// The bindings the web services are hosted with. Each property returns a new binding, so a
    /// caller may change it without affecting other endpoints.
    /// </summary>
    public static class CommonBindings
    {
        /// <summary>
        /// Gets a binding over a named pipe of this machine, with Windows authentication of the caller.
        /// </summary>
        public static Binding NamedPipeBinding => ConfigureQuotas(new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport));

        /// <summary>
        /// Gets an HTTP binding with message security that authenticates the caller by its Windows account.
        /// </summary>
        public static Binding HttpWindowsBinding
        {
            get
            {
                var binding = new WSHttpBinding(SecurityMode.Message);
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                return ConfigureQuotas(binding);
            }
        }

        /// <summary>
        /// Gets an HTTP binding with message security that authenticates the caller by its client certificate.
        /// </summary>
        public static Binding HttpCertificateBinding
        {
            get
            {
                var binding = new WSHttpBinding(SecurityMode.Message);
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
                return ConfigureQuotas(binding);
            }
        }

        /// <summary>
        /// Gets an HTTPS binding that authenticates the caller by its Windows account.
        /// </summary>
        public static Binding HttpsWindowsBinding
        {
            get
            {
                var binding = new WSHttpBinding(SecurityMode.Transport);
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                return ConfigureQuotas(binding);
            }
        }

        /// <summary>
        /// Gets an HTTPS binding that authenticates the caller by its client certificate.
        /// </summary>
        public static Binding HttpsCertificateBinding
        {
            get
            {
                var binding = new WSHttpBinding(SecurityMode.Transport);
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                return ConfigureQuotas(binding);
            }
        }

        /// <summary>
        /// Returns the binding elements of <paramref name="binding"/> with its message encoder replaced by
        /// a binary encoder that compresses the messages with gzip.
        /// </summary>
        /// <param name="binding">The binding to compress.</param>
        public static BindingElementCollection ConfigureBindingForGzip([NotNull] Binding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }

            BindingElementCollection elements = binding.CreateBindingElements();
            MessageEncodingBindingElement encoding = elements.OfType<MessageEncodingBindingElement>().FirstOrDefault();

            var gzipEncoding = new BinaryMessageEncodingBindingElement { CompressionFormat = CompressionFormat.GZip };
            SetMaximumQuotas(gzipEncoding.ReaderQuotas);

            if (encoding == null)
            {
                // The encoder sits directly above the transport, which is always the last element.
                elements.Insert(elements.Count - 1, gzipEncoding);
            }
            else
            {
                elements[elements.IndexOf(encoding)] = gzipEncoding;
            }

            return elements;
        }

        /// <summary>
        /// Lets the operations of the endpoint serialize object graphs of any size.
        /// </summary>
        /// <param name="endpoint">The endpoint to configure.</param>
        public static void ConfigureSerializationBehavior([NotNull] ServiceEndpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (behavior == null)
                {
                    behavior = new DataContractSerializerOperationBehavior(operation);
                    operation.Behaviors.Add(behavior);
                }

                behavior.MaxItemsInObjectGraph = int.MaxValue;
            }
        }

        private static Binding ConfigureQuotas(Binding binding)
        {
            switch (binding)
            {
                case WSHttpBinding httpBinding:
                    httpBinding.MaxReceivedMessageSize = int.MaxValue;
                    SetMaximumQuotas(httpBinding.ReaderQuotas);
                    break;
                case NetNamedPipeBinding pipeBinding:
                    pipeBinding.MaxReceivedMessageSize = int.MaxValue;
                    SetMaximumQuotas(pipeBinding.ReaderQuotas);
                    break;
            }

            return binding;
        }

        private static void SetMaximumQuotas(XmlDictionaryReaderQuotas quotas)
        {
            quotas.MaxArrayLength = int.MaxValue;
            quotas.MaxBytesPerRead = int.MaxValue;
            quotas.MaxDepth = 64;
            quotas.MaxNameTableCharCount = int.MaxValue;
            quotas.MaxStringContentLength = int.MaxValue;
        }
    }
}
