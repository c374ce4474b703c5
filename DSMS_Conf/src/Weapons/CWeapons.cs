/*
 * Models one store loaded on a numbered station. The station constructor marks that station as
 * allowed. Each subclass constructor then sets its subtype number, per-station maximum, launcher
 * and four-part type code. The count comes either from a round number checked against the maximum
 * or from scanning a loadout identifier. GetWeaponType turns an identifier into a subtype number
 * through StringToEnum and builds the matching subclass, trying AIM-9 and then EmptyStation as
 * fallbacks. GetInstanceLua turns the chosen state into a Lua table of fixed keys, reading
 * subclass values through type checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AluminumLua;

namespace DSMS_Conf.Weapons
{
    public abstract class CWeapons
    {
        /// <summary>
        /// Station index from the station constructor, written to the Lua table as StationNumber;
        /// it stays 0 after parameterless construction.
        /// </summary>
        private ushort nStation;
        public bool Loaded { get; set; }

        /// <summary>
        /// Excluded from XML serialization, as are imagepath and raw_data.
        /// </summary>
        [XmlIgnore]
        public string tooltip { get; set; }
        
        [XmlIgnore]
        public string imagepath { get; set; }

        public enum FuzeType : int
        {
            Nose,
            Tail,
            Both
        }

        /// <summary>
        /// Values run 0 to 7; LauncherString and LauncherCode map only some of them and give
        /// fallback text for the rest.
        /// </summary>
        public enum Launcher : ushort
        {
            None = 0,
            LAU68 = 1,
            LAU88 = 2,
            LAU105 = 3,
            LAU117 = 4,
            LAU131 = 5,
            TER = 6,
            SUU25 = 7
        }

        /// <summary>
        /// ClusterBombs.HOF writes its converted height index back into this under "hof" when it is
        /// not nil.
        /// </summary>
        [XmlIgnore]
        public LuaObject raw_data;

        protected Launcher _launcher;
        /// <summary>
        /// Virtual so LGB and IAM can derive the launcher from the round count instead of the
        /// stored field.
        /// </summary>
        public virtual Launcher launcher
        {
            get { return _launcher; }
            set { _launcher = value; }
        }

        /// <summary>
        /// LAU68, LAU117, SUU25 and None all fall through to "PYLON", while LAU131 gives an empty
        /// string.
        /// </summary>
        public string LauncherString
        {
            get
            {
                if (launcher == Launcher.TER)
                    return "TER";

                if (launcher == Launcher.LAU88)
                    return "88";

                if (launcher == Launcher.LAU105)
                    return "2 105";

                if (launcher == Launcher.LAU131)
                    return "";

                return "PYLON";
            }
        }

        /// <summary>
        /// Four comma-separated integers that GetInstanceLua pairs with level3, level1, level4,
        /// level2 in that order, so TER gives level3=47, level1=4, level4=102, level2=15; LAU131
        /// and other unlisted launchers give all zeros.
        /// </summary>
        public string LauncherCode
        {
            get
            {
                if (launcher == Launcher.TER)
                    return "47,4,102,15";

                if (launcher == Launcher.LAU105)
                    return "47,4,40,15";

                if (launcher == Launcher.LAU88)
                    return "47,4,4,15";

                if (launcher == Launcher.LAU68)
                    return "32,4,144,7";

                return "0,0,0,0";
            }
        }

        /// <summary>
        /// Leaves every station flag false, so IsAllowedStation returns false for all stations.
        /// </summary>
        public CWeapons()
        {
            launcher = Launcher.None;
            NumMaxRoundsPerStation = 1;
        }

        public FuzeType Fuze { get; set; }
        /// <summary>
        /// The string ChooseNumRounds overloads write this directly, which skips the maximum check
        /// in NumRounds.
        /// </summary>
        protected ushort Count;

        public ushort NumRounds
        {
            get
            {
                return Count;
            }
            set
            {
                // A value above the maximum is dropped silently and the old count stays, so the
                // maximum must be set before the count.
                if (NumMaxRoundsPerStation >= value)
                    Count = value;
            }
        }

        protected ushort NumMaxRoundsPerStation { get; set; }
        protected virtual ushort CurrentSubType { get { return SubTypeInt; } }

        protected virtual ushort SubTypeInt { get; set; }

        /// <summary>
        /// The station must be 0 to 10, since it indexes the 11-entry bAllowedStations; a larger
        /// value throws before nStation is stored.
        /// </summary>
        public CWeapons(ushort s)
        {
            bAllowedStations[s] = true;
            nStation = s;
            NumMaxRoundsPerStation = 1;
            launcher = Launcher.None;
        }

        protected string _typecode = "0,0,0,0";
        public string TypeCode { get { return _typecode; } set { _typecode = value; } }

        /// <summary>
        /// The count is assigned last and is kept only if NumMaxRoundsPerStation already allows it.
        /// </summary>
        protected void Init(string tooltp, string image, ushort nRounds = 1, Launcher lnchr = Launcher.None)
        {
            tooltip = tooltp;
            imagepath = image;
            launcher = lnchr;
            NumRounds = nRounds;
        }

        protected bool[] bAllowedStations = new bool[11];

        public bool IsAllowedStation(ushort nStation)
        {
            // Indexes past the array's end are reported as not allowed instead of throwing.
            if (nStation > 10)
                return false;

            return bAllowedStations[nStation];
        }

        /// <summary>
        /// The base ignores the station and checks only capacity: with a maximum of 3, nRounds 2
        /// sets the count and Loaded and returns true, while nRounds 4 returns false and changes
        /// nothing.
        /// </summary>
        public virtual bool ChooseNumRounds(ushort nStation, ushort nRounds = 1)
        {
            bool c = false;

            if (NumMaxRoundsPerStation >= nRounds)
            {
                NumRounds = nRounds;
                Loaded = true;
                c = true;
            }

            return c;
        }

        /// <summary>
        /// The base always sets one round and succeeds; subclasses scan the identifier for
        /// multi-round markers.
        /// </summary>
        public virtual bool ChooseNumRounds(string id)
        {
            Count = 1;
            return true;
        }
        
        public virtual bool LauncherAllowed( ushort StationNum, ushort desiredcap, ref Launcher lnchr)
        {
            return false;
        }
        
        /// <summary>
        /// The subclass enum value that StringToEnum gives selects the class.
        /// </summary>
        public static object GetWeaponType(string type, ushort station)
        {
            // StringToEnum returns 0 for unknown text, and no subclass enum uses 0, so such input
            // reaches the default branch. The enums occupy separate ranges (clusters 10–15, pods
            // 20–22, IAM 30–31, LGB 35–36, MK series 40–42, Mavericks 50–53, rockets 60–63), so
            // one ushort switch can pick the class.
            ushort t = StringToEnum(type);
            switch (t)
            {
                case (ushort)ClusterBombs.CBU.CBU87:
                case (ushort)ClusterBombs.CBU.CBU89:
                case (ushort)ClusterBombs.CBU.CBU97:
                case (ushort)ClusterBombs.CBU.CBU103:
                case (ushort)ClusterBombs.CBU.CBU104:
                case (ushort)ClusterBombs.CBU.CBU105:
                    return new ClusterBombs(station, (ClusterBombs.CBU)t);
                case (ushort)Pods.pods.LITENING:
                case (ushort)Pods.pods.ALQ131:
                case (ushort)Pods.pods.ALQ184:
                    return new Pods(station, (Pods.pods)t);
                case (ushort)IAM.gbu.GBU38:
                case (ushort)IAM.gbu.GBU31:
                    return new IAM(station, (IAM.gbu)t);
                case (ushort)LGB.lgb.GBU12:
                case (ushort)LGB.lgb.GBU10:
                    return new LGB(station, (LGB.lgb)t);
                case (ushort)DumbBombs.MKSeries.MK82:
                case (ushort)DumbBombs.MKSeries.MK84:
                case (ushort)DumbBombs.MKSeries.MK82A:
                    return new DumbBombs(station, (DumbBombs.MKSeries)t);
                case (ushort)Maverick.MavTypes.AGM65D:
                case (ushort)Maverick.MavTypes.AGM65G:
                case (ushort)Maverick.MavTypes.AGM65H:
                case (ushort)Maverick.MavTypes.AGM65K:
                    return new Maverick(station, (Maverick.MavTypes)t);
                case (ushort)Rockets.rockets.MK5:
                case (ushort)Rockets.rockets.M151:
                case (ushort)Rockets.rockets.M156:
                case (ushort)Rockets.rockets.M257:
                    return new Rockets(station, (Rockets.rockets)t);
                default:
                {
                    // AIM-9 has no subtype number, so it is matched here by name or by an
                    // identifier fragment; anything else becomes an EmptyStation.
                    if( (type == "AIM9" || type == "AIM-9" || type == "AIM-9M" || type.IndexOf("B73027E18DD3")>-1))
                        return new AIM9M(station);

                    return new EmptyStation();
                 }
            }
        }

        /// <summary>
        /// Each name returned by the category subclasses' EnumToString maps back to the same number
        /// in StringToEnum, e.g. "MK-82AIR" to 42. The setter stores whatever StringToEnum gives,
        /// including 0 or another category's number, for which EnumToString then returns null.
        /// </summary>
        public virtual string CurrentSubTypeStr
        {
            get
            {
                return EnumToString(SubTypeInt);
            }
            set
            {
                SubTypeInt = StringToEnum(value);
            }
        }
           
        /// <summary>
        /// Checks run top to bottom and the first match wins. They mix exact equality,
        /// culture-sensitive string.Compare and substring tests; only the pod names ignore case.
        /// Substring tests make order matter: any text containing "AIR" returns MK82A before the
        /// rocket and Maverick checks run. Unknown text returns 0, and a null string throws at the
        /// first IndexOf call it reaches.
        /// </summary>
        public static ushort StringToEnum(string str)
        {
            if (str == "CBU-87" || string.Compare("{CBU-87}", str) == 0)
                return (ushort)ClusterBombs.CBU.CBU87;
            
            if (str == "CBU-89")
                return (ushort)ClusterBombs.CBU.CBU89;
            
            if (str == "CBU-97" || string.Compare(str, "{5335D97A-35A5-4643-9D9B-026C75961E52}") == 0)
                return (ushort)ClusterBombs.CBU.CBU97;
            
            if (str == "CBU-103" || string.Compare("{CBU_103}", str) == 0)
                return (ushort)ClusterBombs.CBU.CBU103;
            
            if (str == "CBU-104")
                return (ushort)ClusterBombs.CBU.CBU104;
            
            if (str == "CBU-105" || string.Compare("{CBU_105}", str) == 0)
                return (ushort)ClusterBombs.CBU.CBU105;

            //============================
            //*********PODS***************
            if (string.Compare("LITENING",str, true) == 0 || string.Compare("{A111396E-D3E8-4b9c-8AC9-2432489304D5}", str) == 0)
                return (ushort)Pods.pods.LITENING;

            if (string.Compare("ALQ131 D", str, true) == 0 || string.Compare("ALQ131", str, true)==0 || string.Compare("{6D21ECEA-F85B-4E8D-9D51-31DC9B8AA4EF}", str, true)==0)
                return (ushort)Pods.pods.ALQ131;
            
            if (string.Compare("ALQ184", str, true)==0)
                return (ushort)Pods.pods.ALQ184;
            //*********END PODS***********
            //============================

            if (str == "GBU31" || str == "GBU-31" || string.Compare("{GBU-31}", str) == 0)
                return (ushort)IAM.gbu.GBU31;
            
            if (str == "GBU38" || str == "GBU-38" || string.Compare("{GBU-38}", str) == 0)
                return (ushort)IAM.gbu.GBU38;

            if (str == "GBU10" || str == "GBU-10" || string.Compare("{51F9AAE5-964F-4D21-83FB-502E3BFE5F8A}", str) == 0)   
                return (ushort)LGB.lgb.GBU10;
            
            // Substring test: any text containing "GBU-12", such as "3*GBU-12", maps here.
            if (str == "GBU12" || str.IndexOf("GBU-12") > -1 || string.Compare("{DB769D48-67D7-42ED-A2BE-108D566C8B1E}", str) == 0)
                return (ushort)LGB.lgb.GBU12;


            /*Dumb Bombs*/
            if (str == "MK82A" || str == "MK-82AIR" || str.IndexOf("AIR") > -1)
                return (ushort)DumbBombs.MKSeries.MK82A;
            
            if (str == "MK82" || str == "MK-82" || string.Compare("{BCE4E030-38E9-423E-98ED-24BE3DA87C32}", str) == 0 || string.Compare("{60CC734F-0AFA-4E2E-82B8-93B941AB11CF}", str) == 0)//Mk-82
                return (ushort)DumbBombs.MKSeries.MK82;
            
            if (str == "MK84" || str == "MK-84" || string.Compare("{AB8B8299-F1CC-4359-89B5-2172E0CF4A5A}", str) == 0) //{AB8B8299-F1CC-4359-89B5-2172E0CF4A5A} mk 84
                return (ushort)DumbBombs.MKSeries.MK84;

            //===================================
            //********BEGIN ROCKETS**************
            //============================
            if (str.IndexOf("M151") > -1 || str.IndexOf("A3C911DA1527") > -1 || str.IndexOf("C86B157EA9F6") > -1 || str.IndexOf("FC9C60E35E9E") > -1 || str.IndexOf("M-151") > -1)
                return (ushort)Rockets.rockets.M151;
            
            if (str.IndexOf("M156") > -1 || str.IndexOf("0E750BCA1C85") > -1 || str.IndexOf("1739C9A71EF7") > -1 || str.IndexOf("164BFA2AE72F") > -1 || str.IndexOf("M-156") > -1)
                return (ushort)Rockets.rockets.M156;
            
            if (str.IndexOf("M257") > -1 || str.IndexOf("8DE1E4CC0E94") > -1 || str.IndexOf("5D044D3BC22F") > -1 || str.IndexOf("AB05B3ED9C1D") > -1 || str.IndexOf("M-257") > -1)
                return (ushort)Rockets.rockets.M257;
            
            if (str.IndexOf("MK5") > -1 || str.IndexOf("3E54EFE73262") > -1 || str.IndexOf("7C88C22AF7C4") > -1 || str.IndexOf("0853CB371F5C") > -1 || str.IndexOf("MK-5") > -1)
                return (ushort)Rockets.rockets.MK5;
            //***************************************
            //*******BEGIN MAVS*********************
            //***************************************
            if (string.Compare("{444BA8AE-82A7-4345-842E-76154EFCCA46}", str) == 0  || str.IndexOf("AGM_65D")>-1 || string.Compare("{E6A6262A-CA08-4B3D-B030-E1A993B98452}", str)==0 || string.Compare("{DAC53A2F-79CA-42FF-A77A-F5649B601308}", str)==0 || str.IndexOf("AGM-65D")>-1  || str.IndexOf("E1A993B98453")>-1)
                return (ushort)Maverick.MavTypes.AGM65D;

            if (str.IndexOf("AGM_65G")>-1  || str.IndexOf("AGM-65G")>-1)      
                return (ushort)Maverick.MavTypes.AGM65G;
            
            if (str.IndexOf("AGM_65H")>-1  || str.IndexOf("AGM-65H")>-1)         
                return (ushort)Maverick.MavTypes.AGM65H;
            
            if (str == "AGM-65K" || string.Compare("{69DC8AE7-8F77-427B-B8AA-B19D3F478B66}", str) == 0 || str.IndexOf("AGM_65K") > -1)
                return (ushort)Maverick.MavTypes.AGM65K;

            // 0 is outside every subclass enum, and GetWeaponType relies on that for its fallback.
            return 0;
        }

        /// <summary>
        /// The base has no names and returns null; subclasses map their own enum values.
        /// </summary>
        public virtual string EnumToString(ushort n)
        {
            return null;
        }

        public virtual string AsString()
        {
            return "";
        }

        /// <summary>
        /// Most values are fixed; only WpnName, StationNumber, the rocket pylon flag, Type,
        /// LsrCode, LauncherName, Launcher, FuncTime, IsMaverick, Count and hof depend on the
        /// object.
        /// </summary>
        public IDictionary<AluminumLua.LuaObject, AluminumLua.LuaObject> GetInstanceLua()
        {
            var t2 = new Dictionary<AluminumLua.LuaObject, AluminumLua.LuaObject>();

            t2.Add(LuaObject.FromString("ff_dist"), LuaObject.FromNumber(500));
            t2.Add(LuaObject.FromString("WpnName"), LuaObject.FromString(EnumToString(SubTypeInt)));
            t2.Add(LuaObject.FromString("IsHung"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("StationNumber"), LuaObject.FromNumber(nStation));
            t2.Add(LuaObject.FromString("ALQ131Type"), LuaObject.FromNumber(0));
 
            //default should be 0
            t2.Add(LuaObject.FromString("IsInventoryError"), LuaObject.FromNumber(0));

            if (this is Rockets)
            {
                t2.Add(LuaObject.FromString(Rockets.RocketPylon), LuaObject.FromNumber(1));
            }else
                t2.Add(LuaObject.FromString(Rockets.RocketPylon), LuaObject.FromNumber(0));

            t2.Add(LuaObject.FromString("IsProfileMissing"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("Ignition"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("Rpm"), LuaObject.FromNumber(3));
            t2.Add(LuaObject.FromString("NoseFuzeType"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("TailSet"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("Eject"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("LauncherCount"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("TailFuzeType"), LuaObject.FromNumber(1));


            // Code parts are paired with the indexers by position, so TypeCode must be a comma
            // list of at most four integers; a fifth part overruns indexers and a non-integer part
            // makes int.Parse throw.
            Dictionary<AluminumLua.LuaObject, AluminumLua.LuaObject> t1 = new Dictionary<AluminumLua.LuaObject, AluminumLua.LuaObject>();
            var i = 0;
            string[] typecode_split = _typecode.Split(',');
            string[] indexers = { "level3", "level1", "level4", "level2"};
            foreach (var p in typecode_split)
            {
                t1.Add(LuaObject.FromString(indexers[i++]), LuaObject.FromNumber(int.Parse(p)));
            }

            t2.Add(LuaObject.FromString("Type"), LuaObject.FromTable(t1));

            // The non-LGB value 1688 equals LGB's default 0x0698, so an unchanged LGB writes the
            // same laser code as any other store.
            if (this is LGB)
            {
                t2.Add(LuaObject.FromString("LsrCode"), LuaObject.FromNumber(((LGB)this).LsrCode));
            }
            else
                t2.Add(LuaObject.FromString("LsrCode"), LuaObject.FromNumber(1688));

            t2.Add(LuaObject.FromString("LauncherName"), LuaObject.FromString(LauncherString));
            t2.Add(LuaObject.FromString("NoseSet"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("PodSet"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("RocketMotor"), LuaObject.FromNumber(0));

            // Uses the same four indexers for the launcher code, e.g. "0,0,0,0" for a plain pylon
            // gives four zero levels.
            t1 = new Dictionary<AluminumLua.LuaObject, AluminumLua.LuaObject>();
            var launcher_split = LauncherCode.Split(',');
            i = 0;
            foreach (var p in launcher_split)
                t1.Add(LuaObject.FromString(indexers[i++]), LuaObject.FromNumber(int.Parse(p)));

            t2.Add(LuaObject.FromString("Launcher"), LuaObject.FromTable(t1));
            t2.Add(LuaObject.FromString("ALQ184Type"), LuaObject.FromNumber(0));

            if (this is ClusterBombs)
                t2.Add(LuaObject.FromString("FuncTime"), LuaObject.FromNumber(0));
            else
                t2.Add(LuaObject.FromString("FuncTime"), LuaObject.FromNumber( 5 ));
            
            t2.Add(LuaObject.FromString("Fzu39"), LuaObject.FromNumber(0));
            t2.Add(LuaObject.FromString("Config"), LuaObject.FromNumber(4));

            if (this is Maverick)
                t2.Add(LuaObject.FromString("IsMaverick"), LuaObject.FromNumber(1));
            else
                t2.Add(LuaObject.FromString("IsMaverick"), LuaObject.FromNumber(0));

            t2.Add(LuaObject.FromString("series"), LuaObject.FromNumber(4));

            // Reads NumRounds, so counts written directly by the string ChooseNumRounds overloads
            // appear here too.
            t2.Add(LuaObject.FromString("Count"), LuaObject.FromNumber(NumRounds));

            // Cluster bombs write their HOF value, which the setter turns into 0–9 for the listed
            // heights; every other store writes 6.
            if (this is ClusterBombs)
                t2.Add(LuaObject.FromString("hof"), LuaObject.FromNumber(((ClusterBombs)this).HOF));
            else
                t2.Add(LuaObject.FromString("hof"), LuaObject.FromNumber(6));

            
            return t2;
        }

    }//end class
}
