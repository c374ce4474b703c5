/*
 * Rockets load on a LAU131 with up to 21 rounds and a shared type code. Pods take one per station,
 * with a type code set for two of their three subtypes.
 */
using AluminumLua;
using System.Windows.Controls;

namespace DSMS_Conf.Weapons
{
    public class Rockets : CWeapons
    {
        public enum rockets : ushort
        {
            MK5 = 60,
            M151,
            M156,
            M257
        }

        /// <summary>
        /// Key that GetInstanceLua sets to 1 for rockets and 0 for every other store.
        /// </summary>
        public const string RocketPylon = "RocketPylon";

        public Rockets(ushort s, rockets u)
            : base(s)
        {
            SubTypeInt = (ushort)u;
            NumMaxRoundsPerStation = 21;
            // LAU131 has no entry in LauncherCode and gives an empty LauncherString, so rockets
            // write all-zero launcher levels.
            launcher = Launcher.LAU131;
            _typecode = "33,4,147,7";    
        }

        public override string EnumToString(ushort n)
        {
            switch ((rockets)n)
            {
                case rockets.MK5:
                    return "MK-5";
                case rockets.M257:
                    return "M-257";
                case rockets.M156:
                    return "M-156";
                case rockets.M151:
                    return "M-151";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loading from an identifier always gives 7 rounds, below the 21 maximum.
        /// </summary>
        public override bool ChooseNumRounds(string id)
        {
            Count = 7;
            return true;
        }
    }

	public class Pods : CWeapons
	{
        public enum pods : ushort
        {
            LITENING = 20,
            ALQ131=21,
            ALQ184=22
        }

        public Pods(ushort s, pods p)
            :base(s)
        {
            SubTypeInt = (ushort)p;
            NumMaxRoundsPerStation = 1;

            if (p == pods.ALQ131)
                _typecode = "45,4,25,15";

            if (p == pods.LITENING)
                _typecode = "44,4,101,15";
        }

        public override string EnumToString(ushort n)
        {
            switch ((pods)n)
            {
                case pods.ALQ131:
                    // StringToEnum maps this name back, ignoring case.
                    return "ALQ131 D";
                case pods.ALQ184:
                    return "ALQ184";
                case pods.LITENING:
                    return "LITENING";
                default:
                    return null;
            }
        }
	}
    
}
