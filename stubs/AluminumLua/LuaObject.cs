// Stand-in for the AluminumLua library: a Lua value with the members that DSMS calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace AluminumLua
{
    /// <summary>
    /// A Lua value: nil, a boolean, a number, a string or a table. The default value is nil, so a
    /// field that was never assigned reads as nil.
    /// </summary>
    public struct LuaObject : IEnumerable<KeyValuePair<LuaObject, LuaObject>>
    {
        private readonly object value;

        public static readonly LuaObject Nil = new LuaObject();

        internal LuaObject(object v)
        {
            value = v;
        }

        public bool IsNil { get { return value == null; } }

        public bool IsTable { get { return value is IDictionary<LuaObject, LuaObject>; } }

        public bool IsNumber { get { return value is double; } }

        public double AsNumber()
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A string as it is, a number or a boolean as Lua prints it (38, not 38.0).
        /// </summary>
        public string AsString()
        {
            if (IsNumber || value is bool)
            {
                return ToString();
            }
            return value as string;
        }

        /// <summary>
        /// The table itself, not a copy, so a change through it shows in every value holding it.
        /// </summary>
        public IDictionary<LuaObject, LuaObject> AsTable()
        {
            return value as IDictionary<LuaObject, LuaObject>;
        }

        public LuaObject this[LuaObject key]
        {
            get
            {
                LuaObject found;
                return AsTable().TryGetValue(key, out found) ? found : Nil;
            }
            set
            {
                AsTable()[key] = value;
            }
        }

        public static LuaObject FromString(string s)
        {
            return new LuaObject(s);
        }

        public static LuaObject FromNumber(double n)
        {
            return new LuaObject(n);
        }

        public static LuaObject FromTable(IDictionary<LuaObject, LuaObject> table)
        {
            return new LuaObject(table);
        }

        public static implicit operator LuaObject(string s)
        {
            return FromString(s);
        }

        public static implicit operator LuaObject(double n)
        {
            return FromNumber(n);
        }

        public override bool Equals(object obj)
        {
            return obj is LuaObject && Equals(value, ((LuaObject)obj).value);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public IEnumerator<KeyValuePair<LuaObject, LuaObject>> GetEnumerator()
        {
            return AsTable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The value as Lua source: a quoted string, a number in the invariant culture, or a table
        /// constructor that LuaParser reads back to the same values.
        /// </summary>
        public override string ToString()
        {
            if (IsNil)
            {
                return "nil";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (IsNumber)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (IsTable)
            {
                StringBuilder sb = new StringBuilder("{\n");
                foreach (KeyValuePair<LuaObject, LuaObject> pair in AsTable())
                {
                    sb.Append('[').Append(pair.Key).Append("] = ").Append(pair.Value).Append(",\n");
                }
                return sb.Append('}').ToString();
            }
            return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
        }
    }

    /// <summary>
    /// A table read by LuaParser: as in Lua, reading a key that it lacks gives nil.
    /// </summary>
    internal class LuaTable : Dictionary<LuaObject, LuaObject>, IDictionary<LuaObject, LuaObject>
    {
        public new LuaObject this[LuaObject key]
        {
            get
            {
                LuaObject found;
                return TryGetValue(key, out found) ? found : LuaObject.Nil;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
