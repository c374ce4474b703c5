/*
 * Writes SETTINGS.lua text to temp files and opens it with ReadDSMS, which fills a CStores and,
 * through CurrentLoadout, a CLoadOut. The tests then read the profiles, merge in the defaults,
 * change profile fields and the loadout's HOF and laser code, and save. The last test saves
 * through SaveableLua and opens the output again, so the write path is checked against the read
 * path.
 */
using System.IO;
using DSMS_Conf;
using Xunit;

namespace DSMS.Tests
{
    /// <summary>
    /// A mission's DSMS/SETTINGS.lua opened, changed and saved as CDataMan does it.
    /// </summary>
    public class MissionSettingsTests
    {
        /// <summary>
        /// Stations are numbered from 0, and station 1 is absent. MK-84 = 0 on station 2 is kept
        /// out of its store list. Inventory station 4 has no WpnName and a count of 0. No weapon in
        /// the loadout needs OLD ROCKETS.
        /// </summary>
        const string Settings = @"
settings = {
    [""stores""] = {
        [0] = { [""ALQ131""] = 1, [""AIM-9""] = 1 },
        [2] = { [""GBU-12""] = 1, [""MK-84""] = 0, [""AGM-65D""] = 1 },
        [3] = { [""CBU-97""] = 1 },
    },
    [""InventoryReal""] = {
        [0] = { WpnName = ""ALQ131 D"", Count = 1, Type = { level1 = 4, level2 = 15, level3 = 45, level4 = 25 } },
        [2] = { WpnName = ""GBU-12"", Count = 3, LsrCode = 1511, Type = { level1 = 4, level2 = 5, level3 = 36, level4 = 38 } },
        [3] = { WpnName = ""CBU-97"", Count = 1, hof = 4, Type = { level1 = 4, level2 = 5, level3 = 38, level4 = 35 } },
        [4] = { Count = 0, Type = { level1 = 0, level2 = 0, level3 = 0, level4 = 0 } },
    },
    [""profiles""] = {
        [""GBU-12 LOW""] = { Type = { level1 = 4, level2 = 5, level3 = 36, level4 = 38 }, FuzeType = 1, ModeCCIP_RP = 1, MinAlt = 500, AutoLs = 1, LsTime = 8, Qty = 1, Feet = 0, DesTOF = 12 },
        [""CBU-97""] = { Type = { level1 = 4, level2 = 5, level3 = 38, level4 = 35 }, FuzeType = 2, ModeCCIP_RP = 0, MinAlt = 900, AutoLs = 0, LsTime = 0, Qty = 1, Feet = 0, DesTOF = 0 },
        [""OLD ROCKETS""] = { Type = { level1 = 4, level2 = 7, level3 = 33, level4 = 147 }, FuzeType = 0, ModeCCIP_RP = 0, MinAlt = 0, AutoLs = 0, LsTime = 0, Qty = 7, Feet = 0, DesTOF = 0 },
    },
}";

        /// <summary>
        /// A type code is the Type levels in the order level3, level1, level4, level2: GBU-12's {4,
        /// 5, 36, 38} gives "36,4,38,5", and CBU-97's {4, 5, 38, 35} gives "38,4,35,5".
        /// </summary>
        const string Gbu12 = "36,4,38,5";
        const string Cbu97 = "38,4,35,5";

        /// <summary>
        /// The constructor fills stores, passed by ref, from the file; CurrentLoadout then fills
        /// the loadout.
        /// </summary>
        static ReadDSMS Open(string lua, out CStores stores, out CLoadOut load)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, lua);
            stores = new CStores();
            ReadDSMS dsms = new ReadDSMS(ref stores, ref path);
            load = new CLoadOut();
            dsms.CurrentLoadout(ref load);
            return dsms;
        }

        [Fact]
        public void OpeningAMissionReadsItsStoresAndLoadout()
        {
            Open(Settings, out CStores stores, out CLoadOut load);

            // Each name ends with a comma, and the zero-valued MK-84 is left out of station 2's
            // list.
            Assert.Equal("ALQ131,AIM-9,", stores.GetStation(0));
            Assert.Equal("GBU-12,AGM-65D,", stores.GetStation(2));
            Assert.Null(stores.GetStation(1));
            Assert.True(load.Loaded);
            Assert.Equal("ALQ131 D", load.GetStationWeaponName(0));
            Assert.Equal("GBU-12", load.GetStationWeaponName(2));
            Assert.Equal("3", load.GetWeaponCountAsString(2));
            Assert.Equal("CBU-97", load.GetStationWeaponName(3));
            Assert.Null(load.GetStationWeaponName(4));
            // A station with no WpnName reads as no name and a count of "0".
            Assert.Equal("0", load.GetWeaponCountAsString(4));
            // HOF reads back as its stored 4 and the laser code as 1511, each looked up by type
            // code.
            Assert.Equal(4, load.GetHOF(Cbu97));
            Assert.Equal(1511, load.GetLsrCode(Gbu12));
        }

        [Fact]
        public void SettingsWithoutStoresAreNotRead()
        {
            // Settings without a stores table load no loadout, and no profiles are read either.
            ReadDSMS dsms = Open("settings = { [\"profiles\"] = { } }", out CStores stores, out CLoadOut load);
            CProfiles profs = new CProfiles();

            Assert.False(load.Loaded);
            Assert.False(dsms.GetProfiles(ref profs));
        }

        [Fact]
        public void MissionProfilesThenDefaultsAsLibraryProfiles()
        {
            ReadDSMS dsms = Open(Settings, out CStores stores, out CLoadOut load);
            CProfiles profs = new CProfiles();

            // With false as the second argument, each profile read from the mission counts as both
            // a mission profile and a library profile; CBU-97 keeps the mission's MinAlt of 900.
            Assert.True(dsms.GetProfiles(ref profs, false));
            Assert.True(profs["GBU-12 LOW"].MissionProfile);
            Assert.True(profs["GBU-12 LOW"].LibraryProfile);
            Assert.Equal("900", profs["CBU-97"].MinAlt);

            // The defaults replace same-named profiles (CBU-97's MinAlt becomes 0) and add
            // library-only ones such as MK-84, while GBU-12 LOW stays a mission profile.
            Assert.True(dsms.LoadDefaultProfiles(ref profs));
            Assert.True(profs["GBU-12 LOW"].MissionProfile);
            Assert.False(profs["MK-84"].MissionProfile);
            Assert.True(profs["MK-84"].LibraryProfile);
            Assert.Equal("0", profs["CBU-97"].MinAlt);
            Assert.Equal(Cbu97, profs["CBU-97"].TypeCode);

            // Only weapons in the loadout need a profile: MK-84 is stored at 0 and is in no
            // station, and AGM-65H is nowhere.
            Assert.True(load.IsNeededProfile(profs["GBU-12"]));
            Assert.True(load.IsNeededProfile(profs["CBU-97"]));
            Assert.False(load.IsNeededProfile(profs["MK-84"]));
            Assert.False(load.IsNeededProfile(profs["AGM-65H"]));
        }

        [Fact]
        public void ChangingAProfileAndTheLoadout()
        {
            ReadDSMS dsms = Open(Settings, out CStores stores, out CLoadOut load);
            CProfiles profs = new CProfiles();
            dsms.GetProfiles(ref profs);
            CProfile prof = profs["GBU-12 LOW"];

            // The setters take display strings. HOF is stored as an index, so "4" reads back as
            // "1200".
            prof.AutoLs = "No";
            prof.MinAlt = "1500";
            prof.LsTime = "12";
            prof.ReleaseMode = "CCIP";
            prof.Fuzing = "Tail";
            prof.Feet = "75";
            prof.HOF = "4";
            Assert.Equal("No", prof.AutoLs);
            Assert.Equal("1500", prof.MinAlt);
            Assert.Equal("12", prof.LsTime);
            Assert.Equal("CCIP", prof.ReleaseMode);
            Assert.Equal("Tail", prof.Fuzing);
            Assert.Equal("75", prof.Feet);
            Assert.Equal("1200", prof.HOF);

            // Qty decides the release mode: 1 gives ReleaseMode 0, and 3 gives 2.
            prof.Qty = "1";
            Assert.Equal(0, prof.data["ReleaseMode"].AsNumber());
            prof.Qty = "3";
            Assert.Equal("3", prof.Qty);
            Assert.Equal(2, prof.data["ReleaseMode"].AsNumber());

            string cbu = Cbu97, gbu = Gbu12;
            // Only the cluster bomb takes a HOF and only the GBU-12 a laser code; each call on the
            // other weapon returns false. A HOF of 2600 is stored as index 8.
            Assert.True(load.SetHOF(ref cbu, 2600));
            Assert.False(load.SetHOF(ref gbu, 2600));
            Assert.Equal(8, load.GetHOF(Cbu97));
            Assert.True(load.SetLsrCode(ref gbu, 1688));
            Assert.False(load.SetLsrCode(ref cbu, 1522));
            Assert.Equal(1688, load.GetLsrCode(Gbu12));
            Assert.True(load.IsModified);
        }

        [Fact]
        public void ANewProfileIsACopyUnderItsOwnName()
        {
            ReadDSMS dsms = Open(Settings, out CStores stores, out CLoadOut load);
            CProfiles profs = new CProfiles();
            dsms.GetProfiles(ref profs);

            // The copy has its own data: changing newp's MinAlt to 1500 leaves GBU-12 LOW at 500.
            CProfile newp = new CProfile(profs["GBU-12 LOW"]);
            newp.Name = "GBU-12 HIGH";
            profs[newp.Name] = newp;
            dsms.AddNewProfile(ref newp);

            Assert.Same(newp, profs["GBU-12 HIGH"]);
            Assert.Equal("500", newp.MinAlt);
            Assert.Equal("GBU-12 LOW", profs["GBU-12 LOW"].Name);
            newp.MinAlt = "1500";
            Assert.Equal("500", profs["GBU-12 LOW"].MinAlt);
            string saved = "";
            // Saving without a table still writes the added profile's name.
            dsms.Save(ref saved);
            Assert.Contains("\"GBU-12 HIGH\"", saved);
        }

        [Fact]
        public void ASavedMissionOpensWithItsChanges()
        {
            ReadDSMS dsms = Open(Settings, out CStores stores, out CLoadOut load);
            CProfiles profs = new CProfiles();
            dsms.GetProfiles(ref profs, false);
            dsms.LoadDefaultProfiles(ref profs);
            // Each profile is marked as a mission profile only if the loadout needs it, which
            // decides what SaveableLua keeps.
            foreach (CProfile p in profs)
            {
                p.MissionProfile = load.IsNeededProfile(p);
            }
            string cbu = Cbu97, gbu = Gbu12;
            load.SetHOF(ref cbu, 300);
            load.SetLsrCode(ref gbu, 1733);

            string saved = "";
            dsms.Save(ref saved, dsms.SaveableLua(ref profs, ref load));
            // SaveableLua's text begins "settings= {" and opens again through the same
            // constructor.
            Assert.StartsWith("settings= {", saved);

            ReadDSMS again = Open(saved, out CStores stores2, out CLoadOut load2);
            Assert.NotNull(stores2.GetStation(0));
            Assert.Equal("GBU-12", load2.GetStationWeaponName(2));
            Assert.Equal("3", load2.GetWeaponCountAsString(2));
            Assert.Equal("CBU-97", load2.GetStationWeaponName(3));
            Assert.Null(load2.GetStationWeaponName(4));
            // A HOF of 300 opens again as 0, while the laser code 1733 is kept.
            Assert.Equal(0, load2.GetHOF(Cbu97));
            Assert.Equal(1733, load2.GetLsrCode(Gbu12));

            CProfiles profs2 = new CProfiles();
            again.GetProfiles(ref profs2);
            Assert.NotNull(profs2["GBU-12 LOW"]);
            Assert.NotNull(profs2["CBU-97"]);
            // WPNS OFF, which the settings text never names, survives the save; OLD ROCKETS and
            // MK-84 are dropped because no weapon in the loadout needs them.
            Assert.NotNull(profs2["WPNS OFF"]);
            Assert.Null(profs2["OLD ROCKETS"]);
            Assert.Null(profs2["MK-84"]);
        }
    }
}
