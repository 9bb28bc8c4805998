using System.IO;
using System.Text;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    /// <summary>
    /// A string writer that declares UTF-8, so an XML document saved into it says encoding="utf-8".
    /// </summary>
    public sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder builder)
            : base(builder)
        {
        }

        public override Encoding Encoding => Encoding.UTF8;
    }
}
