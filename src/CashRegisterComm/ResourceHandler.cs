using System.IO;
using System.Linq;

namespace Ixledex.CashRegisterComm
{
    public static class ResourceHandler
    {
        /// <summary>
        /// The bytes of the library's embedded resource with this file name, or null when the
        /// library holds none.
        /// </summary>
        public static byte[] ExtractResource(string name)
        {
            var assembly = typeof(ResourceHandler).Assembly;
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("." + name));
            if (resourceName == null)
                return null;
            using (var resource = assembly.GetManifestResourceStream(resourceName))
            using (var bytes = new MemoryStream())
            {
                resource.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
