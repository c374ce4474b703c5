/*
 * Loads aircraft weapon loadouts and weapon profiles from AluminumLua tables, lets callers read
 * and edit them, and writes loadouts back as Lua. A CLoadOut fills an 11-slot station array from a
 * loadout table or a mission table. It then answers per-station queries and changes HOF and laser
 * codes on the weapons that match a type code. CProfiles holds profiles in a fixed array that must
 * be packed from slot 0, because its enumerator stops at the first empty slot. CProfile shows
 * fields of its Lua table as strings. CStores reads a nested allowed-stores table into one
 * comma-joined list of store names per station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AluminumLua;
using DSMS_Conf;
using DSMS_Conf.Weapons;

namespace DSMS_Conf
{
    [Serializable]
    public class CLoadOuts : System.Collections.IEnumerable
    {
        /// <summary>
        /// Set only by the array constructor; the name indexer and the enumerator both read this
        /// array directly.
        /// </summary>
        private CLoadOut[] loadouts;

        public CLoadOuts()
        {
        }

        public CLoadOuts(CLoadOut[] loads)
        {
            loadouts = loads;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)GetEnumerator();
        }

        public CloadOutsEnum GetEnumerator()
        {
            return new CloadOutsEnum(loadouts);
        }

        /// <summary>
        /// Linear search that returns the first loadout whose Name equals the key exactly, or null
        /// when no loadout has that name.
        /// </summary>
        public CLoadOut this[string name]
        {
            get
            {
                foreach (CLoadOut loadout in loadouts)
                {
                    if (loadout.Name == name)
                    {
                        return loadout;
                    }
                }
                return null;
            }
        }
    }

    public class CloadOutsEnum : System.Collections.IEnumerator
    {
        private CLoadOut[] loadouts;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public CloadOutsEnum(CLoadOut[] loads)
        {
            loadouts = loads;
        }

        public bool MoveNext()
        {
            position++;
            // With an empty array the first call returns false, so a foreach over an empty set
            // runs zero times.
            return (position < loadouts.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        public CLoadOut Current
        {
            get
            {
                // Reading Current before the first MoveNext (position -1) or after the end makes
                // the index throw; that error is turned into InvalidOperationException, as the
                // IEnumerator contract expects.
                try
                {
                    return loadouts[position];
                }
                catch
                {
                    throw new InvalidOperationException();
                }
            }
        }

        // Implement IEnumerator.Current, which is also required.
        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }
    }

    [Serializable]
    public class CLoadOut
    {
        protected string loadoutname;
        protected LuaObject raw_data;
        /// <summary>
        /// Slot index is the station number 0 to 10; a null slot means no weapon is known for that
        /// station.
        /// </summary>
        protected CWeapons[] weapons = new CWeapons[11];
        private bool bLoaded = false;
        private bool bModified = false;

        public bool IsModified => bModified;

        public bool Loaded => bLoaded;

        public string Name => loadoutname;

        /// <summary>
        /// Reads a loadout table whose keys are station numbers used directly as slot indices, so
        /// they must lie in 0..10. When o is not a table nothing changes and the previous Loaded
        /// state is returned; a first call with a non-table returns false.
        /// </summary>
        public bool Init(ref LuaObject o)
        {
            if (o.IsTable)
            {
                IDictionary<LuaObject, LuaObject> dict = o.AsTable();
                raw_data = o;
                foreach (var key in dict.Keys)
                {
                    int StationIndex = (int)key.AsNumber();
                    // Entries whose value is not a table are skipped, so their slots keep whatever
                    // they held before.
                    if (o[key].IsTable)
                    {
                        IDictionary<LuaObject, LuaObject> stationTable = o[key].AsTable();

                        string CLSID = "";
                        if (!stationTable["WpnName"].IsNil)
                        {
                            CLSID = stationTable["WpnName"].AsString();
                        }
                        // A station with no WpnName is still looked up; when the lookup yields
                        // null the slot stays empty and none of its fields are read.
                        weapons[StationIndex] = (CWeapons)CWeapons.GetWeaponType(CLSID, (ushort)StationIndex);
                        if (weapons[StationIndex] != null)
                        {
                            weapons[StationIndex].raw_data = o[key];
                            int StationQty = (int)stationTable["Count"].AsNumber();
                            weapons[StationIndex].ChooseNumRounds((ushort)StationIndex, (ushort)StationQty);
                            LuaObject type = stationTable["Type"];
                            // The level order 3,1,4,2 must stay the same as in CProfile.TypeCode,
                            // because profiles are matched to stations by comparing these strings
                            // in IsNeededProfile and the HOF and laser code accessors.
                            weapons[StationIndex].TypeCode = type["level3"].AsString() + "," + type["level1"].AsString() + ","
                                + type["level4"].AsString() + "," + type["level2"].AsString();
                            // Only cluster bombs carry a HOF entry and only LGBs carry a LsrCode
                            // entry, so each is read just for its own weapon type.
                            if (weapons[StationIndex] is ClusterBombs)
                            {
                                ((ClusterBombs)weapons[StationIndex]).HOF = (ushort)stationTable["hof"].AsNumber();
                            }
                            if (weapons[StationIndex] is LGB)
                            {
                                LGB lgb = (LGB)weapons[StationIndex];
                                lgb.LsrCode = (ushort)stationTable["LsrCode"].AsNumber();
                            }
                        }
                    }
                }
                bLoaded = true;
            }
            return bLoaded;
        }

        /// <summary>
        /// Mission tables number stations from 1, so key 1 fills slot 0 and key 11 fills slot 10.
        /// The round count is chosen from the CLSID, and no type code, HOF or laser code is read,
        /// so TypeCode-based lookups find nothing for these weapons.
        /// </summary>
        public bool InitFromMission(ref LuaObject o)
        {
            if (o.IsTable)
            {
                IDictionary<LuaObject, LuaObject> dict = o.AsTable();
                raw_data = o;
                foreach (var key in dict.Keys)
                {
                    // Mission station keys start at 1
                    int StationIndex = (int)key.AsNumber() - 1;
                    if (o[key].IsTable)
                    {
                        IDictionary<LuaObject, LuaObject> stationTable = o[key].AsTable();
                        string CLSID = stationTable["CLSID"].AsString();
                        weapons[StationIndex] = (CWeapons)CWeapons.GetWeaponType(CLSID, (ushort)StationIndex);
                        if (weapons[StationIndex] != null)
                        {
                            weapons[StationIndex].ChooseNumRounds(CLSID);
                        }
                    }
                }
                bLoaded = true;
            }
            return bLoaded;
        }

        /// <summary>
        /// Builds a Lua table keyed 0, 1, 2 and so on, one entry per slot of the weapons array (11
        /// as created). Empty slots get an EmptyStation entry, so the station numbers stay
        /// continuous; for example, with weapons only in slots 0 and 5, keys 1 to 4 and 6 to 10
        /// hold empty stations.
        /// </summary>
        public LuaObject GetInventoryLua()
        {
            IDictionary<LuaObject, LuaObject> loadoutLuaForm = new Dictionary<LuaObject, LuaObject>();
            int i = 0;
            foreach (CWeapons w in weapons)
            {
                if (w != null)
                {
                    loadoutLuaForm.Add(LuaObject.FromNumber(i++), LuaObject.FromTable(w.GetInstanceLua()));
                }
                else
                {
                    EmptyStation empty = new EmptyStation();
                    loadoutLuaForm.Add(LuaObject.FromNumber(i++), LuaObject.FromTable(empty.GetInstanceLua()));
                }
            }
            return LuaObject.FromTable(loadoutLuaForm);
        }

        // For the Event Subscriber/Publisher
        public delegate void LoadHandler(object sender, System.EventArgs e);
        /// <summary>
        /// Subscribers receive this loadout as sender and empty EventArgs; they get nothing that
        /// says which weapon or station was loaded.
        /// </summary>
        public event LoadHandler LoadStationEvent;
        public bool LoadStation(ref CWeapons wp)
        {
            if (LoadStationEvent != null)
            {
                LoadStationEvent.Invoke(this, new System.EventArgs());
            }
            // always return false, we don't check whether something is overwritten
            return false;
        }

        /// <summary>
        /// Returns null for a station index of 11 or more or for an empty slot, so callers must
        /// check for null before using the name.
        /// </summary>
        public string GetStationWeaponName(ushort i)
        {
            if (i < 11)
            {
                if (weapons != null)
                {
                    if (weapons[i] != null)
                    {
                        return weapons[i].CurrentSubTypeStr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text "0" rather than null for out-of-range or empty stations, so a display
        /// can show it directly.
        /// </summary>
        public string GetWeaponCountAsString(ushort i)
        {
            if (i < 11)
            {
                if (weapons != null)
                {
                    if (weapons[i] != null)
                    {
                        return weapons[i].NumRounds.ToString();
                    }
                }
            }
            return "0";
        }

        /// <summary>
        /// Every cluster bomb whose type code matches gets the new HOF, not just the first one
        /// found. Before Init or InitFromMission succeeds this does nothing and returns false. The
        /// result is true only if at least one weapon was changed, and only then is the loadout
        /// marked as modified.
        /// </summary>
        public bool SetHOF(ref string type, ushort hof)
        {
            bool cluster = false;
            if (bLoaded)
            {
                foreach (CWeapons weapon in weapons)
                {
                    if (weapon is ClusterBombs && weapon.TypeCode == type)
                    {
                        cluster = true;
                        ((ClusterBombs)weapon).HOF = hof;
                        bModified = true;
                    }
                }
            }
            return cluster;
        }

        /// <summary>
        /// Returns the HOF of the first matching cluster bomb; 0 means either no match or a loadout
        /// that is not yet loaded.
        /// </summary>
        public ushort GetHOF(string type)
        {
            if (bLoaded)
            {
                foreach (CWeapons weapon in weapons)

                {
                    if (weapon is ClusterBombs && weapon.TypeCode == type)
                    {
                        return ((ClusterBombs)weapon).HOF;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Works like SetHOF, but for laser-guided bombs and their laser code: it updates every
        /// match and flags the loadout only when something changed.
        /// </summary>
        public bool SetLsrCode(ref string type, ushort code)
        {
            bool lgb = false;
            if (bLoaded)
            {
                foreach (CWeapons weapon in weapons)
                {
                    if (weapon is LGB && weapon.TypeCode == type)
                    {
                        lgb = true;
                        ((LGB)weapon).LsrCode = code;
                        bModified = true;
                    }
                }
            }
            return lgb;
        }

        public ushort GetLsrCode(string type)
        {
            if (bLoaded)
            {
                foreach (CWeapons weapon in weapons)
                {
                    if (weapon is LGB && weapon.TypeCode == type)
                    {
                        return ((LGB)weapon).LsrCode;
                    }
                }
            }
            // This fixed value is returned when the loadout is not loaded or holds no LGB with
            // that type code.
            return 1688;
        }

        /// <summary>
        /// Codes are packed to the front and unused entries stay null, so an index into the result
        /// is not a station number. For example, weapons in slots 2 and 7 give codes[0] and
        /// codes[1], and codes[2..10] stay null.
        /// </summary>
        public string[] GetTypeCodes()
        {
            string[] codes = new string[11];
            int i = 0;
            foreach (CWeapons weapon in weapons)
            {
                if (weapon != null)
                {
                    codes[i++] = weapon.TypeCode;
                }
            }
            return codes;
        }

        public bool IsNeededProfile(CProfile prof)
        {
            string[] codes = GetTypeCodes();
            foreach (string code in codes)
            {
                // string.CompareTo uses the current culture, while the HOF and laser code lookups
                // use ==; both compare the same comma-joined level strings.
                if (code != null && code.CompareTo(prof.TypeCode) == 0)
                {
                    return true;
                }
            }
            // Any Maverick on the loadout makes the profile with this one fixed type code needed,
            // even when no station's own type code matches it.
            foreach (CWeapons weapon in weapons)
            {
                if (weapon != null && weapon is Maverick && prof.TypeCode == "8,4,138,4")
                {
                    return true;
                }
            }
            return false;
        }
    }

    [Serializable]

    public class CProfiles : System.Collections.IEnumerable
    {
        /// <summary>
        /// Set only by a successful lookup through the name indexer, so LastProfile follows the
        /// most recent name that was found.
        /// </summary>
        private string lastQuery;

        /// <summary>
        /// 200 fixed slots for the default constructor; the array constructor replaces it with the
        /// caller's array and its length.
        /// </summary>
        private CProfile[] profiles { get; set; } = new CProfile[200];
        /// <summary>
        /// Returned by LastProfile when nothing has been looked up yet and slot 0 is empty, so
        /// callers never get null in that case.
        /// </summary>
        private CProfile blankProf { get; set; } = new CProfile("Blank", new LuaObject());

        public CProfiles()
        {
        }

        public CProfiles(CProfile[] profs)
        {
            profiles = profs;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)GetEnumerator();
        }

        public ProfileEnum GetEnumerator()
        {
            return new ProfileEnum(profiles);
        }

        public CProfile LastProfile
        {
            get
            {
                if (lastQuery != null)
                {
                    // Looks the name up again, which sets lastQuery once more; if that profile has
                    // been renamed since, this returns null instead of falling back.
                    return this[lastQuery];
                }
                else if (profiles[0] == null)
                {
                    return blankProf;
                }
                else
                {
                    return profiles[0];
                }
            }
        }

        public CProfile this[int ind]
        {
            get
            {
                // Raw array access: an empty slot gives null, and an index outside the array
                // throws.
                return profiles[ind];
            }
        }

        public CProfile this[string ind]
        {
            get
            {
                foreach (CProfile profile in profiles)
                {
                    if (profile != null && profile.Name == ind)
                    {
                        lastQuery = ind;
                        return profile;
                    }
                }
                return null;
            }
            // If a profile with this name exists, only its data is replaced; the existing object
            // keeps its name, flags and HOF, and every profile with that name is updated.
            // Otherwise the new profile goes into the slot numbered by the count of non-null
            // entries, which is the first free slot only while the entries are packed from 0.
            set
            {
                bool overwrite = false;
                int i = 0;
                foreach (CProfile profile in profiles)
                {
                    if (profile != null)
                    {
                        i++;
                        if (profile.Name == ind)
                        {
                            profile.data = value.data;
                            overwrite = true;
                        }
                    }
                }
                if (!overwrite)
                {
                    profiles[i] = value;
                }
            }
        }
    }

    public class ProfileEnum : System.Collections.IEnumerator
    {
        public CProfile[] profiles;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public ProfileEnum(CProfile[] profs)
        {
            profiles = profs;
        }

        public bool MoveNext()
        {
            position++;
            // Stops at the end of the array and also at the first null slot, so entries after a
            // gap are never enumerated.
            if (position >= profiles.Length)
            {
                return false;
            }
            else
            {
                return ((profiles[position]) != null);
            }
        }

        public void Reset()
        {
            position = -1;
        }

        public CProfile Current
        {
            get
            {
                try
                {
                    return profiles[position];
                }
                catch
                {
                    throw new InvalidOperationException();
                }
            }
        }

        // Implement IEnumerator.Current, which is also required.
        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }
    }

    [Serializable]

    public class CProfile
    {
        private string name;
        /// <summary>
        /// The Lua table behind every field accessor below; a nil object makes the getters return
        /// their defaults and the setters do nothing.
        /// </summary>
        public LuaObject data;

        public bool MissionProfile
        {
            get { return bMissionProf; }
            set { bMissionProf = value; }
        }

        /// <summary>
        /// Green marks a mission profile and black marks any other; LibraryProfileBrush below does
        /// the same for the library flag.
        /// </summary>
        public Brush MissionProfileBrush
        {
            get
            {
                if (MissionProfile)
                {
                    return Brushes.Green;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }

        public Brush LibraryProfileBrush
        {
            get
            {
                if (LibraryProfile)
                {
                    return Brushes.Green;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }

        public bool LibraryProfile
        {
            get { return bLibraryProf; }
            set { bLibraryProf = value; }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                bModified = true;
            }
        }
        private bool bModified;
        private bool bLibraryProf;
        /// <summary>
        /// New profiles count as mission profiles unless a caller clears this flag.
        /// </summary>
        private bool bMissionProf = true;

        public CProfile()
        {
        }

        /// <summary>
        /// Setting the name through the property also marks the new profile as modified.
        /// </summary>
        public CProfile(string n, LuaObject d)
        {
            Name = n;
            data = d;
        }

        public CProfile(CProfile p)
        {
            // Assigns the field directly, so the copy is not marked modified; the mission and
            // library flags keep their defaults instead of taking p's values.
            name = String.Copy(p.Name);
            // The new profile gets its own copy of the table's fields, so an edit through one
            // profile does not show in the other.
            data = LuaObject.FromTable(new Dictionary<LuaObject, LuaObject>(p.data.AsTable()));
        }

        /// <summary>
        /// Writes the profile as one Lua table entry in the form ["name"]= data, followed by a
        /// comma, so profiles can be joined into a larger table text.
        /// </summary>
        public override string ToString()
        {
            var key = "[\"" + name + "\"]= ";

            return key + data.ToString() + ",";
        }

        public string Fuzing
        {
            get
            {
                if (!data.IsNil)
                {
                    // FuzeType 0 maps to N/T, 1 to Nose and 2 to Tail; any other number reads as
                    // N/A.
                    return ((int)data.AsTable()["FuzeType"].AsNumber()) switch
                    {
                        0 => "N/T",
                        1 => "Nose",
                        2 => "Tail",
                        _ => "N/A",
                    };
                }
                return "N/A";
            }
            set
            {
                if (!data.IsNil)
                {
                    
                    // Any value other than Nose or Tail is stored as 0, so writing back N/T or N/A
                    // both give code 0, which then reads as N/T.
                    int i = 0;
                    if (value == "Nose")
                    {
                        i = 1;
                    }
                    if (value == "Tail")
                    {
                        i = 2;
                    }
                    data.AsTable()["FuzeType"] = i;
                    bModified = true;
                }
            }
        }

        public string ReleaseMode
        {
            get
            {
                if (!data.IsNil)
                {
                    // Only 0 and 1 are known; any other stored number falls through to N/A.
                    switch ((int)data.AsTable()["ModeCCIP_RP"].AsNumber())
                    {
                        case 0:
                            return "CCIP";
                        case 1:
                            return "CCRP";
                    }
                }
                return "N/A";
            }
            set
            {
                if (!data.IsNil)
                {
                    if (value == "CCIP")
                    {
                        data.AsTable()["ModeCCIP_RP"] = 0d;
                    }
                    if (value == "CCRP")
                    {
                        data.AsTable()["ModeCCIP_RP"] = 1d;
                    }
                    // The profile is marked modified even when the value is neither CCIP nor CCRP
                    // and the table was left unchanged.
                    bModified = true;
                }
            }
        }

        public string MinAlt
        {
            get
            {
                if (!data.IsNil)
                {
                    return data.AsTable()["MinAlt"].AsString();
                }
                return "0";
            }
            set
            {
                if (!data.IsNil)
                {
                    // short.Parse throws on text that is not a whole number or lies outside
                    // -32768..32767, and it does so before the table or the modified flag changes.
                    // LsTime, Qty and Feet follow the same rule.
                    data.AsTable()["MinAlt"] = short.Parse(value);
                    bModified = true;
                }
            }
        }

        public string AutoLs
        {
            get
            {
                if (!data.IsNil)
                {
                    // Only a stored value of exactly 1 reads as Yes; a missing or other value
                    // reads as No.
                    if (data.AsTable()["AutoLs"].AsNumber() == 1d)
                    {
                        return "Yes";
                    }
                }
                return "No";
            }
            set
            {
                if (!data.IsNil)
                {
                    // Any text other than Yes, including No or an empty string, stores 0.
                    if (value == "Yes")
                    {
                        data.AsTable()["AutoLs"] = 1d;
                    }
                    else
                    {
                        data.AsTable()["AutoLs"] = 0d;
                    }
                    bModified = true;
                }
            }
        }

        public string LsTime
        {
            get
            {
                if (!data.IsNil)
                {
                    return data.AsTable()["LsTime"].AsString();
                }
                return "0";
            }
            set
            {
                if (!data.IsNil)
                {
                    data.AsTable()["LsTime"] = short.Parse(value);
                    bModified = true;
                }
            }
        }

        public string Qty
        {
            get
            {
                if (!data.IsNil)
                {
                    return data.AsTable()["Qty"].AsString();
                }
                return "1";
            }
            set
            {
                if (!data.IsNil)
                {
                    data.AsTable()["Qty"] = short.Parse(value);
                    bModified = true;
                    // A quantity above 1 also writes 2 under the ReleaseMode key of the table,
                    // which is a different key from the ModeCCIP_RP field used by the ReleaseMode
                    // property. Setting the quantity back to 1 leaves that entry as it is.
                    if (short.Parse(value) > 1)
                    {
                        data.AsTable()["ReleaseMode"] = 2d;
                    }
                }
            }
        }

        public string Feet
        {
            get
            {
                if (!data.IsNil)
                {
                    return data.AsTable()["Feet"].AsString();
                }
                return "0";
            }
            set
            {
                if (!data.IsNil)
                {
                    data.AsTable()["Feet"] = short.Parse(value);
                    bModified = true;
                }
            }
        }

        /// <summary>
        /// Read-only view of the DesTOF entry; there is no setter, so it cannot be changed through
        /// this profile.
        /// </summary>
        public string TOF
        {
            get
            {
                if (!data.IsNil)
                {
                    return data.AsTable()["DesTOF"].AsString();
                }
                return "0";
            }
        }

        public string LsCode { get; set; }

        /// <summary>
        /// Held only in this object, not in data. Digits 0 to 9 are turned into heights, for
        /// example "4" becomes "1200". Any other text is kept as given, so "1200" stays "1200", and
        /// a later read never returns a bare digit.
        /// </summary>
        public string HOF
        {
            get
            {
                return hof;
            }
            set
            {
                switch (value)
                {
                    case "0":
                        this.hof = "300";
                        break;
                    case "1":
                        this.hof = "500";
                        break;
                    case "2":
                        this.hof = "700";
                        break;
                    case "3":
                        this.hof = "900";
                        break;
                    case "4":
                        this.hof = "1200";
                        break;
                    case "5":
                        this.hof = "1500";
                        break;
                    case "6":
                        this.hof = "1800";
                        break;
                    case "7":
                        this.hof = "2200";
                        break;
                    case "8":
                        this.hof = "2600";
                        break;
                    case "9":
                        this.hof = "3000";
                        break;
                    default:
                        this.hof = value;
                        break;
                }
            }
        }
        private string hof;

        /// <summary>
        /// Built in the same level order as CLoadOut.Init, so the two strings can be compared
        /// directly; a nil data object gives an empty string.
        /// </summary>
        public string TypeCode
        {
            get
            {
                if (!data.IsNil)
                {
                    LuaObject type = data.AsTable()["Type"];
                    return type["level3"].AsString() + "," + type["level1"].AsString() + ","
                        + type["level4"].AsString() + "," + type["level2"].AsString();
                }
                return "";
            }
        }
    }

    [Serializable]
    public class CStores : System.IDisposable
    {
        //Number of stations on aircraft
        private string[] pylons = new string[11];

        public CStores()
        {
        }

        public void Print()
        {
            int i = 0;
            foreach (string k in pylons)
            {
                // Prints every station, including the empty ones, which show a blank load.
                Console.WriteLine("Loads on station({0}): {1}", i++, k);
            }
        }

        public string GetStation(ushort n)
        {
            // Station numbers above the last index give null instead of throwing, and so does a
            // station that has no list.
            if (n > (pylons.Length - 1))
            {
                return null;
            }
            else
            {
                return pylons[n];
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Walks the table recursively and collects in loads the keys whose value is exactly 1.
        /// When it reaches a numeric key, everything collected so far is stored as that station's
        /// list and loads is cleared. Because a table value is walked before its own key is
        /// checked, the names inside a station's subtable end up on that station.
        /// </summary>
        public void LoadAllowedStores(LuaObject val, ref List<string> loads)
        {
            if (!val.IsTable)
            {
                return;
            }
            IDictionary<LuaObject, LuaObject> store = val.AsTable();
            foreach (KeyValuePair<LuaObject, LuaObject> pair in store)
            {
                if (pair.Value.IsTable)
                {
                    LoadAllowedStores(pair.Value, ref loads);
                }

                // Trace: for the entry [3] = { X = 1, Y = 1 }, the recursion adds X and Y, then
                // key 3 stores "X,Y," (with a trailing comma) in pylons[3] and empties loads. The
                // numeric key must lie in 0..10 to index pylons.
                if (pair.Key.IsNumber)
                {
                    string str = "";

                    foreach (string g in loads)
                    {
                        str += g;
                        str += ",";
                    }
                    pylons[(int)pair.Key.AsNumber()] = str;
                    loads.Clear();
                }

                // Only entries whose value is exactly 1 name an allowed store; entries with other
                // numbers are ignored.
                if (pair.Value.IsNumber)
                {
                    if (pair.Value.AsNumber() == 1d)
                    {
                        loads.Add(pair.Key.AsString());
                    }
                }
            }
        }
    }
}
