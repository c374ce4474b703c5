/*
 * Checks CWeapons' name lookup, weapon types, round limits and station range, the HOF mapping, how
 * CProfile handles values outside its choices, CProfiles' indexing by name and position, and
 * CLoadOut's matching of a Maverick to its profile.
 */
using System.Collections.Generic;
using AluminumLua;
using DSMS_Conf;
using DSMS_Conf.Weapons;
using Xunit;

namespace DSMS.Tests
{
    /// <summary>
    /// The rules that the loadout and the profiles rest on.
    /// </summary>
    public class WeaponRulesTests
    {
        /// <summary>
        /// The lookup takes display names in any case, pylon ids and launcher prefixes such as
        /// TER_9A_3*; AIM-9 and the empty name give 0.
        /// </summary>
        [Theory]
        [InlineData("CBU-97", 12)]
        [InlineData("{CBU_105}", 15)]
        [InlineData("alq131", 21)]
        [InlineData("TER_9A_3*GBU-12", 35)]
        [InlineData("{60CC734F-0AFA-4E2E-82B8-93B941AB11CF}", 40)]
        [InlineData("LAU_88_AGM_65H_2", 52)]
        [InlineData("AIM-9", 0)]
        [InlineData("", 0)]
        public void NamesAndIdsGiveTheirWeapon(string name, int expected)
        {
            Assert.Equal(expected, CWeapons.StringToEnum(name));
        }

        [Fact]
        public void WeaponTypesByName()
        {
            // GetWeaponType still returns AIM9M for AIM-9, whose lookup gives 0, and returns
            // EmptyStation for a name it doesn't know.
            Assert.IsType<ClusterBombs>(CWeapons.GetWeaponType("CBU-97", 3));
            Assert.IsType<LGB>(CWeapons.GetWeaponType("GBU-12", 3));
            Assert.IsType<AIM9M>(CWeapons.GetWeaponType("AIM-9", 0));
            Assert.IsType<EmptyStation>(CWeapons.GetWeaponType("NOTHING", 3));
        }

        [Fact]
        public void RoundsAboveTheLimitAreIgnored()
        {
            LGB gbu = (LGB)CWeapons.GetWeaponType("GBU-12", 2);
            // Three rounds are accepted and four refused, and the refused call leaves NumRounds at
            // 3.
            Assert.True(gbu.ChooseNumRounds(2, 3));
            Assert.False(gbu.ChooseNumRounds(2, 4));
            Assert.Equal(3, gbu.NumRounds);
            Assert.Equal(CWeapons.Launcher.TER, gbu.launcher);

            Maverick mav = (Maverick)CWeapons.GetWeaponType("AGM-65D", 2);
            // The Maverick refuses 4 for its first argument and accepts 2.
            Assert.False(mav.ChooseNumRounds(4, 1));
            Assert.True(mav.ChooseNumRounds(2, 1));
            Assert.Equal(CWeapons.Launcher.LAU117, mav.launcher);
        }

        [Fact]
        public void StationsOutOfRange()
        {
            CLoadOut load = new CLoadOut();
            CStores stores = new CStores();

            // Station 11 is out of range for every lookup, and MK-82 is also not allowed on
            // station 4.
            Assert.Null(load.GetStationWeaponName(11));
            Assert.Equal("0", load.GetWeaponCountAsString(11));
            Assert.Null(stores.GetStation(11));
            Assert.False(((CWeapons)CWeapons.GetWeaponType("MK-82", 3)).IsAllowedStation(11));
            Assert.False(((CWeapons)CWeapons.GetWeaponType("MK-82", 3)).IsAllowedStation(4));
        }

        [Fact]
        public void HeightsOfFunctionMapToTheirIndex()
        {
            ClusterBombs cbu = (ClusterBombs)CWeapons.GetWeaponType("CBU-97", 3);
            // A HOF of 1800 is stored as index 6; 1000 stays as it is.
            cbu.HOF = 1800;
            Assert.Equal(6, cbu.HOF);
            cbu.HOF = 1000;
            Assert.Equal(1000, cbu.HOF);

            CProfile prof = new CProfile();
            // Index "9" reads back as "3000 feet"; "1000" stays as it is.
            prof.HOF = "9";
            Assert.Equal("3000", prof.HOF);
            prof.HOF = "1000";
            Assert.Equal("1000", prof.HOF);
        }

        [Fact]
        public void ProfileValuesOutsideTheirChoices()
        {
            // Values that are not among the choices are ignored: Fuzing still reads "N/T" for
            // FuzeType 1, ReleaseMode "CCRP", and AutoLs "No". A non-numeric MinAlt throws and
            // keeps 500.
            CProfile prof = new CProfile("P", LuaObject.FromTable(new Dictionary<LuaObject, LuaObject>
            {
                { "FuzeType", 1 }, { "ModeCCIP_RP", 1 }, { "MinAlt", 500 }, { "AutoLs", 1 }
            }));

            prof.Fuzing = "Both";
            prof.ReleaseMode = "LADD";
            prof.AutoLs = "yes";
            Assert.Throws<System.FormatException>(() => prof.MinAlt = "high");
            Assert.Equal("N/T", prof.Fuzing);
            Assert.Equal("CCRP", prof.ReleaseMode);
            Assert.Equal("No", prof.AutoLs);
            Assert.Equal("500", prof.MinAlt);

            // A blank profile keeps Qty at "1" when set to "3" and has an empty type code.
            CProfile blank = new CProfiles().LastProfile;
            blank.Qty = "3";
            Assert.Equal("1", blank.Qty);
            Assert.Equal("", blank.TypeCode);
        }

        [Fact]
        public void ProfilesByName()
        {
            CProfiles profs = new CProfiles();
            CProfile a = new CProfile("A", LuaObject.FromNumber(1));
            profs["A"] = a;
            profs["B"] = new CProfile("B", LuaObject.FromNumber(2));
            // Assigning to an existing name updates that profile's data in place: a keeps position
            // 0 and now holds 3.
            profs["A"] = new CProfile("A", LuaObject.FromNumber(3));

            Assert.Same(a, profs[0]);
            Assert.Equal(3, a.data.AsNumber());
            Assert.Equal("B", profs[1].Name);
            Assert.Null(profs[2]);
            Assert.Null(profs["C"]);
            // LastProfile returns A even though B was added after it.
            Assert.Same(a, profs.LastProfile);
        }

        [Fact]
        public void AMaverickNeedsTheMaverickProfile()
        {
            // Key 3 becomes a number through the implicit double conversion, as parsed pylon keys
            // are.
            LuaObject pylons = LuaObject.FromTable(new Dictionary<LuaObject, LuaObject>
            {
                { 3, LuaObject.FromTable(new Dictionary<LuaObject, LuaObject> { { "CLSID", "AGM_65K" } }) }
            });
            CLoadOut load = new CLoadOut();
            load.InitFromMission(ref pylons);
            LuaObject type = LuaObject.FromTable(new Dictionary<LuaObject, LuaObject>
            {
                { "level1", 4 }, { "level2", 4 }, { "level3", 8 }, { "level4", 138 }
            });
            CProfile prof = new CProfile("AGM-65H", LuaObject.FromTable(new Dictionary<LuaObject, LuaObject> { { "Type", type } }));

            // An AGM_65K on pylon 3 needs the profile whose Type levels are 4, 4, 8, 138.
            Assert.True(load.IsNeededProfile(prof));
        }
    }
}
