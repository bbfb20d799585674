using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace elletor.core.Utils
{
    public static class ExtractResources
    {
        /// <summary>
        /// The bytes of the resource embedded in this assembly whose file name starts with the name
        /// given (e.g. "Montserrat-Bold" for the font file); null when there is none.
        /// </summary>
        public static async Task<byte[]> ExtractResource(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains("." + name + "."));
            if (resourceName == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
