using System.IO;
using System.Text;

namespace Assets.Scripts.StringHelpers
{
    /// <summary>
    /// A StringWriter that says it is UTF-8, so an XML writer over it declares UTF-8.
    /// </summary>
    public class UTF8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
