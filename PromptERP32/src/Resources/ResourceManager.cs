using System;
using System.IO;
using System.Reflection;

namespace PromptERP.Resources
{
    public static class ResourceManager
    {
        /// <summary>
        /// The assembly with that simple name from the program's folder, or null when its file is
        /// not there.
        /// </summary>
        public static Assembly ResolveAssembly(string name)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new AssemblyName(name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
