/*
 * Runs a mission chunk through LuaParser, finds the player's unit under the blue coalition with
 * ReadDSMS's SearchKey, and checks the stations, names and counts that CLoadOut builds from its
 * pylons. It also runs ReadDSMS's private ConsumeComments by reflection on a temp file, and checks
 * that a unit with no Player skill gives nil.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AluminumLua;
using DSMS_Conf;
using Xunit;

namespace DSMS.Tests
{
    /// <summary>
    /// A mission opened for the first time: the player's pylons, as LoadDefaultLoadout finds and
    /// hands them on.
    /// </summary>
    public class FirstMissionTests
    {
        /// <summary>
        /// Subclasses ReadDSMS so that SearchKey can be called from inside it.
        /// </summary>
        class MissionReader : ReadDSMS
        {
            public LuaObject FindPlayer(LuaObject blue)
            {
                // As used here, the search returns the unit whose skill is Player, passing over
                // the Client unit before it, and returns nil when no unit matches.
                return (LuaObject)SearchKey(blue, "");
            }
        }

        /// <summary>
        /// Unit 1 is a Client and unit 2 the Player, so the search has to pass over the first unit.
        /// The player's pylons skip 2 and 6 to 8, and end with a store that names no weapon, so
        /// both gaps and unknown stores are covered.
        /// </summary>
        const string Mission = @"
mission = {
    [""coalition""] = { [""blue""] = { [""country""] = { [1] = { [""plane""] = { [""group""] = { [1] = { [""units""] = {
        [1] = { [""skill""] = ""Client"", [""payload""] = { [""pylons""] = { [1] = { [""CLSID""] = ""{CBU_105}"" } } } },
        [2] = { [""skill""] = ""Player"", [""payload""] = { [""pylons""] = {
            [1] = { [""CLSID""] = ""{6D21ECEA-F85B-4E8D-9D51-31DC9B8AA4EF}"" },
            [3] = { [""CLSID""] = ""{E6A6262A-CA08-4B3D-B030-E1A993B98452}"" },
            [4] = { [""CLSID""] = ""TER_3*Mk-82AIR"" },
            [5] = { [""CLSID""] = ""{5335D97A-35A5-4643-9D9B-026C75961E52}"" },
            [9] = { [""CLSID""] = ""LAU131_M151"" },
            [10] = { [""CLSID""] = ""UNKNOWN_STORE"" },
        } } },
    } } } } } } } },
}";

        [Fact]
        public void ThePlayersPylonsGiveTheLoadout()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Mission);
            // Parse copies each global that the chunk assigns into ctx.Variables, which makes
            // "mission" readable below.
            LuaContext ctx = new LuaContext();
            ctx.AddBasicLibrary();
            ctx.AddIoLibrary();
            new LuaParser(ctx, path).Parse();

            // AsTable returns the parsed LuaTable, which re-implements IDictionary, so this
            // indexer is LuaTable's own and gives nil for a missing key instead of throwing.
            LuaObject blue = ctx.Variables["mission"].AsTable()["coalition"].AsTable()["blue"];
            LuaObject player = new MissionReader().FindPlayer(blue);
            Assert.Equal("Player", player["skill"].AsString());
            // LuaObject's indexer uses TryGetValue, so a missing payload or pylons entry would
            // read as nil here.
            LuaObject pylons = player["payload"]["pylons"];
            CLoadOut load = new CLoadOut();

            Assert.True(load.InitFromMission(ref pylons));
            // Pylon n lands on station n-1: pylon 1 becomes station 0, and the missing pylon 2
            // leaves station 1 with no name.
            Assert.Equal("ALQ131 D", load.GetStationWeaponName(0));
            Assert.Null(load.GetStationWeaponName(1));
            Assert.Equal("AGM-65D", load.GetStationWeaponName(2));
            Assert.Equal("2", load.GetWeaponCountAsString(2));
            // Pylon 4's "TER_3*Mk-82AIR" gives station 3 the upper-cased name MK-82AIR and a count
            // of 3.
            Assert.Equal("MK-82AIR", load.GetStationWeaponName(3));
            Assert.Equal("3", load.GetWeaponCountAsString(3));
            Assert.Equal("CBU-97", load.GetStationWeaponName(4));
            Assert.Equal("1", load.GetWeaponCountAsString(4));
            Assert.Equal("M-151", load.GetStationWeaponName(8));
            Assert.Equal("7", load.GetWeaponCountAsString(8));
            // Pylon 10's unknown store gives station 9 no name but still a count of 1.
            Assert.Null(load.GetStationWeaponName(9));
            Assert.Equal("1", load.GetWeaponCountAsString(9));
        }

        static void ConsumeComments(string path)
        {
            // Invoke wraps any exception that the private method throws in a
            // TargetInvocationException, which the second test relies on.
            typeof(ReadDSMS).GetMethod("ConsumeComments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ReadDSMS(), new object[] { path });
        }

        [Fact]
        public void CommentsAreStrippedButStringsAndAFailedMissionAreKept()
        {
            string path = Path.GetTempFileName();
            // The string holds "--", escaped quotes and a backslash-newline whose next line begins
            // with "--"; only the trailing "-- end of descr" lies outside the string.
            File.WriteAllText(path, "mission = {\n    [\"descr\"] = \"Go in low -- then \\\"pop\\\"\\\n-- and climb\", -- end of descr\n}\n");
            ConsumeComments(path);
            // The comment is dropped but the space before it stays, and every dash inside the
            // string survives; CRLF is folded to LF before comparing.
            Assert.Equal("mission = {\n    [\"descr\"] = \"Go in low -- then \\\"pop\\\"\\\n-- and climb\", \n}\n", File.ReadAllText(path).Replace("\r\n", "\n"));

            // With a directory in the way under the file's name plus ".new", the second call is
            // expected to throw and leave the mission file starting with its first line.
            Directory.CreateDirectory(path + ".new");
            Assert.ThrowsAny<TargetInvocationException>(() => ConsumeComments(path));
            Assert.StartsWith("mission = {", File.ReadAllText(path));
        }

        [Fact]
        public void NoPlayerGivesNil()
        {
            // A lone unit whose skill is Client, built through the implicit string conversions.
            LuaObject unit = LuaObject.FromTable(new Dictionary<LuaObject, LuaObject> { { "skill", "Client" } });

            Assert.True(new MissionReader().FindPlayer(unit).IsNil);
        }
    }
}
