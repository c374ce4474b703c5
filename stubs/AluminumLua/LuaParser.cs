// Stand-in for the AluminumLua library: runs a Lua chunk with MoonSharp and turns the global
// variables that it assigns into LuaObject values.
using System;
using System.IO;
using MoonSharp.Interpreter;

namespace AluminumLua
{
    public class LuaParser : IDisposable
    {
        private readonly LuaContext context;
        private readonly string path;
        private readonly TextReader reader;

        public LuaParser(LuaContext ctx, string file)
        {
            context = ctx;
            path = file;
        }

        public LuaParser(LuaContext ctx, StreamReader stream)
        {
            context = ctx;
            reader = stream;
        }

        /// <summary>
        /// The chunk writes its globals into a table of its own, which reads through to the
        /// libraries, so only what it assigns reaches the context's variables.
        /// </summary>
        public void Parse()
        {
            string text = reader != null ? reader.ReadToEnd() : File.ReadAllText(path);
            Script script = new Script(context.Modules);
            Table env = new Table(script);
            env.MetaTable = new Table(script);
            env.MetaTable["__index"] = script.Globals;
            script.DoString(text, env, path);
            foreach (TablePair pair in env.Pairs)
            {
                context.Variables[pair.Key.String] = ToLuaObject(pair.Value);
            }
        }

        private static LuaObject ToLuaObject(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Boolean:
                    return new LuaObject(v.Boolean);
                case DataType.Number:
                    return v.Number;
                case DataType.String:
                    return v.String;
                case DataType.Table:
                    LuaTable table = new LuaTable();
                    foreach (TablePair pair in v.Table.Pairs)
                    {
                        table[ToLuaObject(pair.Key)] = ToLuaObject(pair.Value);
                    }
                    return LuaObject.FromTable(table);
                default:
                    return LuaObject.Nil;
            }
        }

        /// <summary>
        /// Parse reads the whole chunk at once, so nothing is held open afterwards.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
