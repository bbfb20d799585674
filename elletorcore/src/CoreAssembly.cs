using System.Reflection;

namespace elletor.core
{
    public static class CoreAssembly
    {
        /// <summary>
        /// The path of elletor.core.dll, the assembly that holds the ribbon's commands.
        /// </summary>
        public static string GetAssemblyLocation()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
    }
}
