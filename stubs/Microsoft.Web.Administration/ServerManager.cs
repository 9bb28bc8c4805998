// Stand-in for IIS's configuration API (Microsoft.Web.Administration.ServerManager). It reads the
// sites and application pools of %windir%\system32\inetsrv\config\applicationHost.config (the
// windir environment variable) and writes them back on CommitChanges. There is no IIS process
// behind it: the state of an application pool is its autoStart attribute, and the certificate of
// an https binding is its certificateHash attribute (hex), where IIS asks HTTP.sys.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private readonly string _ConfigurationPath;
        private readonly XDocument _Document;

        public ServerManager()
        {
            string windir = Environment.GetEnvironmentVariable("windir") ?? throw new InvalidOperationException("The windir environment variable is not set.");
            _ConfigurationPath = Path.Combine(windir, "system32", "inetsrv", "config", "applicationHost.config");
            _Document = XDocument.Load(_ConfigurationPath);

            XElement applicationHost = _Document.Root?.Element("system.applicationHost");
            Sites = new SiteCollection((applicationHost?.Element("sites")?.Elements("site") ?? Enumerable.Empty<XElement>()).Select(element => new Site(element)));
            ApplicationPools = new ApplicationPoolCollection((applicationHost?.Element("applicationPools")?.Elements("add") ?? Enumerable.Empty<XElement>()).Select(element => new ApplicationPool(element)));
        }

        public SiteCollection Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        /// <summary>
        /// Writes the changes made through this instance to applicationHost.config.
        /// </summary>
        public void CommitChanges()
        {
            _Document.Save(_ConfigurationPath);
        }

        public void Dispose()
        {
        }
    }
}
