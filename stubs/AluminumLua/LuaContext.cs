// Stand-in for the AluminumLua library: the context that parsed chunks assign their variables in.
using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace AluminumLua
{
    public class LuaContext
    {
        internal CoreModules Modules = CoreModules.None;

        /// <summary>
        /// The global variables that the parsed chunks assign; a later chunk replaces the ones it
        /// assigns again and keeps the rest.
        /// </summary>
        public IDictionary<string, LuaObject> Variables { get; } = new Dictionary<string, LuaObject>();

        public void AddBasicLibrary()
        {
            Modules |= CoreModules.Basic;
        }

        public void AddIoLibrary()
        {
            Modules |= CoreModules.IO;
        }
    }
}
