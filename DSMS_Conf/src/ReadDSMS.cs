/*
 * Parses Lua scripts with AluminumLua and moves their data between a shared LuaContext and the
 * program's store, loadout and profile objects. The constructor that takes a file, or
 * LoadDefaultProfiles with its embedded SETTINGS.lua, fills the shared context and sets bInit.
 * CurrentLoadout, GetProfiles and Save then read that context, and each does nothing until bInit
 * is true. LoadDefaultLoadout rewrites a mission file without its comments, parses it into a
 * separate context and takes the player's pylons from it. SaveableLua merges profiles and
 * inventory into the "settings" table and returns the context, which Save turns into text.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using AluminumLua;

namespace DSMS_Conf
{
    public class ReadDSMS
    {
        /// <summary>
        /// Set once a parse has yielded usable data; LoadDefaultLoadout also sets it, although it
        /// fills only its own local context.
        /// </summary>
        private bool bInit = false;
        /// <summary>
        /// Shared by every method: the file constructor and LoadDefaultProfiles parse into it, and
        /// SaveableLua and AddNewProfile change it in place.
        /// </summary>
        private LuaContext context = new LuaContext();

        /// <summary>
        /// Leaves the context empty and bInit false, so a load method must run before the readers
        /// can return true.
        /// </summary>
        public ReadDSMS()
        {
            // Do nothing
        }

        public ReadDSMS(ref CStores stores, ref string file)
        {
            // The basic and io libraries are registered before parsing, so the script can call
            // their functions while it is parsed.
            context.AddBasicLibrary();
            context.AddIoLibrary();
            LuaParser p = new LuaParser(context, file);
            p.Parse();
            foreach (KeyValuePair<string, LuaObject> var in context.Variables)
            {
                LuaObject obj = var.Value;
                
                if (obj.IsTable)
                {
                    foreach (KeyValuePair<LuaObject, LuaObject> entry in obj.AsTable())
                    {
                        // A key is matched by its ToString text with the surrounding quotes, so
                        // the string key stores compares equal to "\"stores\"".
                        if (entry.Key.ToString() == "\"stores\"")
                        {
                            List<String> errors = new List<string>();
                            stores.LoadAllowedStores(entry.Value, ref errors);
                            // Set only when some top-level table holds "stores"; with no such
                            // entry, the later reads stay disabled.
                            bInit = true;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Hands the first top-level "InventoryReal" value to load.Init and returns that call's
        /// result.
        /// </summary>
        public bool CurrentLoadout(ref CLoadOut load)
        {
            bool bRet = false;
            if (bInit)
            {
                foreach (KeyValuePair<string, LuaObject> var in context.Variables)
                {
                    LuaObject obj = var.Value;

                    if (obj.IsTable)
                    {
                        foreach (KeyValuePair<LuaObject, LuaObject> entry in obj.AsTable())
                        {
                            if (entry.Key.ToString() == "\"InventoryReal\"")
                            {
                                LuaObject inv = entry.Value;
                                return load.Init(ref inv);
                            }
                        }

                    }
                }
            }
            // Reached only when no table holds InventoryReal, so the result here is false.
            return bInit && bRet;
        }

        /// <summary>
        /// Copies each entry of every top-level "profiles" table into profs under its string key.
        /// </summary>
        public bool GetProfiles(ref CProfiles profs, bool bLib = false)
        {
            bool bRet = false;
            if (bInit)
            {
                foreach (KeyValuePair<string, LuaObject> var in context.Variables)
                {
                    LuaObject obj = var.Value;

                    if (obj.IsTable)
                    {
                        foreach (KeyValuePair<LuaObject, LuaObject> entry in obj.AsTable())
                        {
                            if (entry.Key.ToString() == "\"profiles\"")
                            {
                                LuaObject prof = entry.Value;
                                IDictionary<LuaObject, LuaObject> luaProfs = prof.AsTable();
                                foreach (LuaObject lKey in luaProfs.Keys)
                                {
                                    string key = lKey.AsString();
                                    profs[key] = new CProfile(key, luaProfs[key]);
                                    // Every profile loaded here is marked as a library profile.
                                    // With bLib true, MissionProfile is false, so SaveableLua
                                    // later drops it from the saved table.
                                    profs[key].LibraryProfile = true;
                                    profs[key].MissionProfile = !bLib;
                                }
                                bRet = true;
                            }
                        }

                    }
                }

            }
            // True only when the context is initialised and a "profiles" table was found.
            return bInit & bRet;
        }

        /// <summary>
        /// path is a folder holding a "mission" file, and that file is rewritten on disk before it
        /// is parsed.
        /// </summary>
        public bool LoadDefaultLoadout(ref CLoadOut load, string path)
        {
            bool bRet = false;
            //First, remove all the comments
            ConsumeComments(path + @"\mission");
            LuaContext ctxLocal = new LuaContext();
            ctxLocal.AddBasicLibrary();
            ctxLocal.AddIoLibrary();
            LuaParser p = new LuaParser(ctxLocal, path + @"\mission");
            p.Parse();
            foreach (KeyValuePair<string, LuaObject> var in ctxLocal.Variables)
            {
                LuaObject obj = var.Value;

                if (obj.IsTable)
                {
                    // Each top-level table is indexed as coalition, then blue, and the blue side
                    // is searched for the player's unit.
                    LuaObject coal = obj.AsTable()["coalition"];
                    LuaObject blue = coal.AsTable()["blue"];
                    LuaObject player = (LuaObject)SearchKey(blue, "");
                    if (!player.IsNil)
                    {

                        LuaObject pyld = player["payload"]["pylons"];
                        bRet = load.InitFromMission(ref pyld);
                        bInit = true;
                       // Stops at the first table that holds a player, so later tables are not
                       // read.
                       break;
                    }
                    else
                    {
                        // Shown once for each top-level table without a player unit, and the loop
                        // then goes on.
                        MessageBox.Show("Error, Player A10-C not found in mission");
                    }


                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes a filtered copy to "&lt;path&gt;.new" and then moves it over the original. The
        /// swap runs only once the whole copy is written; when the filtering throws, the finally
        /// block just closes both files and the original stays as it was.
        /// </summary>
        void ConsumeComments(string path)
        {
            if (File.Exists(path))
            {
                StreamReader sr = null;
                StreamWriter sw = null;
                try
                {
                    //Open the File
                    sr = File.OpenText(path);
                    File.Delete(path + ".new");
                    sw = File.CreateText(path + ".new");
                    String line;
                    // A string value may hold "--" and may go on over the next line, so the
                    // quotes are followed from line to line.
                    bool bInString = false;
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        // Ends as the index of the first "--" outside a string, or -1 when the
                        // line has none.
                        int n = -1;
                        for (int c = 0; c < line.Length && n < 0; c++)
                        {
                            // Skips the escaped character. In x = "a\"--" -- c, the escaped quote
                            // leaves the string open, so the inner -- is kept, and the -- after
                            // the closing quote cuts the line there.
                            if (line[c] == '\\')
                            {
                                c++;
                            }
                            else if (line[c] == '"')
                            {
                                bInString = !bInString;
                            }
                            else if (!bInString && String.CompareOrdinal(line, c, "--", 0, 2) == 0)
                            {
                                n = c;
                            }
                        }
                        if (n >= 0)
                        {
                            // Drops everything from the comment marker onward; whitespace before
                            // it stays.
                            line = line.Remove(n, line.Length - n);
                        }

                        //If the settings script is switched off, re-enable it
                        n = line.IndexOf("[\"DSMS/SETTINGS.lua\"] = 0,");
                        // A match counts only after the first column. The whole line is replaced,
                        // so its indentation and any other text on it are lost.
                        if (n > 0)
                        {
                            line = "[\"DSMS/SETTINGS.lua\"] = 1,";
                        }
                        sw.WriteLine(line);
                        line = sr.ReadLine();
                    }
                    // Both files must be closed before Delete and Move can act on them; the second
                    // Close in finally then does nothing.
                    sr.Close();
                    sw.Close();
                    File.Delete(path);
                    File.Move(path + ".new", path);
                }
                finally
                {
                    sr?.Close();
                    sw?.Close();
                }
            }
        }

        /// <summary>
        /// Walks nested tables depth-first and returns the first table whose "skill" value is
        /// "Player", or LuaObject.Nil. For example, a unit table under blue's groups holding skill
        /// = "Player" is returned as it stands.
        /// </summary>
        protected object SearchKey(object o, string k)
        {
            if (o is LuaObject)
            {
                LuaObject lObj = (LuaObject)o;
                if (lObj.IsTable)
                {
                    IDictionary<LuaObject, LuaObject> lTbl = lObj.AsTable();

                    if (lTbl.Keys.Contains("skill"))
                    {
                        if (lTbl["skill"].AsString() == "Player")
                        {
                            return o;
                        }
                    }

                    // Keys are visited in the dictionary's own order, so with several player units
                    // that order decides which one is returned.
                    foreach (LuaObject key in lTbl.Keys)
                    {
                        object ret = SearchKey(lTbl[key], k);
                        // Every return path gives a LuaObject, either o after its type check or
                        // Nil, so the cast holds.
                        if (!((LuaObject)ret).IsNil)
                        {
                            return ret;
                        }


                    }
                }

            }
            return LuaObject.Nil;
        }
        /// <summary>
        /// Parses the embedded SETTINGS.lua into the shared context and reads its profiles as
        /// library profiles, with MissionProfile false.
        /// </summary>
        public bool LoadDefaultProfiles(ref CProfiles prof)
        {
            bool bRet = false;

            using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("DSMS_Conf.SETTINGS.lua")))
            {

                LuaParser p = new LuaParser(context, sr);
                p.Parse();
                bRet = true;
                // Must come before GetProfiles, which returns false while bInit is unset.
                bInit = true;
                bRet = GetProfiles(ref prof, true);

            };
            return bRet;
        }

        /// <summary>
        /// data stays unchanged when the context is uninitialised or has no variable matching
        /// "settings" in any letter case.
        /// </summary>
        public void Save(ref string data, LuaContext con = null)
        {
            StringBuilder sb = null;
            if (bInit)
            {
                if (con == null)
                {
                    con = context;
                }
                foreach (KeyValuePair<string, LuaObject> var in con.Variables)
                {
                    if (String.Compare(var.Key, "settings", true) == 0)
                    {

                        // KeyValuePair.ToString gives "[key, value]", using the value's own
                        // ToString text; when several keys match, the last one wins.
                        sb = new StringBuilder(var.ToString());
                    }
                }
                if ((sb != null) && (sb.Length > 0))
                {
                    // Turns "[settings, {…}]" into "settings, {…}" by removing the brackets. The
                    // comma at index 8 then falls within the first ten characters and becomes "=",
                    // giving "settings= {…}", while commas inside the value are untouched.
                    sb.Remove(0, 1);
                    sb.Remove(sb.Length - 1, 1);
                    sb.Replace(',', '=', 0, 10);
                    data = sb.ToString();
                }
            }

        }
        /// <summary>
        /// Changes the shared context itself and returns it for Save; it does not check bInit.
        /// </summary>
        public LuaContext SaveableLua(ref CProfiles profs, ref CLoadOut load)
        {
            foreach (KeyValuePair<string, LuaObject> var in context.Variables)
            {
                if (String.Compare(var.Key, "settings", true) == 0)
                {
                    LuaObject set = var.Value;
                    
                    int index = 1;
                    foreach(CProfile currProf in profs)
                    {
                        if(currProf != null)
                        {
                            // Library-only profiles are removed by name, while mission profiles
                            // are added only when absent, so an existing entry keeps its Lua data.
                            if (!currProf.MissionProfile && (set.IsTable))
                            {
                                LuaObject prof = set["profiles"];
                                if (prof.AsTable().ContainsKey(currProf.Name))
                                {
                                    prof.AsTable().Remove(currProf.Name);
                                }
                            }
                            if (currProf.MissionProfile && (set.IsTable))
                            {
                                LuaObject prof = set["profiles"];
                                if (!prof.AsTable().ContainsKey(currProf.Name))
                                {
                                    prof.AsTable().Add(currProf.Name, currProf.data);
                                }
                            }
                        }
                    }

                    if (set.IsTable)
                    {

                        IDictionary<LuaObject, LuaObject> lvar = set.AsTable();

                        // An existing InventoryReal is left as is and is not refreshed from load
                        // here.
                        if (!lvar.ContainsKey("InventoryReal"))
                        {
                            //Might be first time, so lets add Inventory
                            lvar["InventoryReal"] = load.GetInventoryLua();
                        }
                        if (lvar.ContainsKey("profiles"))
                        {
                            LuaObject profileTable = lvar["profiles"];
                            foreach (LuaObject prof in profileTable.AsTable().Keys)
                            {
                                IDictionary<LuaObject, LuaObject> profData = profileTable.AsTable()[prof.AsString()].AsTable();
                                // Numbers profiles from 1 in key enumeration order as Lua numbers,
                                // so three profiles get 1.0, 2.0 and 3.0.
                                profData["index"] = (double)index++;
                            }
                        }

                    }



                }

            }
           
            return context;
        }
        public void AddNewProfile(ref CProfile prof)
        {
            // Uses the exact key "settings", unlike Save's case-insensitive match.
            LuaObject set = context.Variables["settings"]["profiles"];

            // Assigns by name, so a profile already holding that name is overwritten.
            set[prof.Name] = prof.data;
        }
    }
}
