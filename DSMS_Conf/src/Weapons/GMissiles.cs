/*
 * Missile classes: Maverick picks its launcher from the requested round count and reads
 * multi-round loadouts from identifier fragments, while AIM9M always loads two rounds on a LAU105.
 */
using System;

namespace DSMS_Conf.Weapons
{
    public abstract class Missiles : CWeapons
	{
		protected Missiles(ushort s)
            :base(s)
        {
        }
	}//end missiles

    public class Maverick : Missiles
    {
        public enum MavTypes : ushort
        {
            AGM65D = 50,
            AGM65G,
            AGM65H,
            AGM65K
        }

        public Maverick(ushort s, MavTypes u)
            : base(s)
        {
            NumMaxRoundsPerStation = 3;
            SubTypeInt = (ushort)u;

            if (u == MavTypes.AGM65G)
                _typecode = "8,4,139,4";

            if (u == MavTypes.AGM65D)
                _typecode = "8,4,77,4";

            if (u == MavTypes.AGM65H)
                _typecode = "8,4,138,4";

            if( u == MavTypes.AGM65K )
                _typecode = "8,4,61,4";
        }

        /// <summary>
        /// The station must be 0–10, since it indexes bAllowedStations directly. One round selects
        /// LAU117 and two or three select LAU88; the launcher is set before the base capacity
        /// check, and four or more leave it unchanged and then fail against the maximum of 3.
        /// </summary>
        public override bool ChooseNumRounds(ushort nStation, ushort nRounds = 1)
        {
            if (bAllowedStations[nStation] == false)
                return false;

            if (nRounds == 1)
                launcher = Launcher.LAU117;
            else if (nRounds < 4)
                launcher = Launcher.LAU88;


            return base.ChooseNumRounds(nStation, nRounds);
        }

        public override string EnumToString(ushort n)
        {
            switch ((MavTypes)n)
            {
                case MavTypes.AGM65D:
                    return "AGM-65D";
                case MavTypes.AGM65G:
                    return "AGM-65G";
                case MavTypes.AGM65H:
                    return "AGM-65H";
                case MavTypes.AGM65K:
                    return "AGM-65K";
                default:
                    return null;
            }
        }



        /// <summary>
        /// Later tests override earlier ones, so an id containing "LAU_88_AGM_65H_3" first matches
        /// "LAU_88_AGM_65H" for 1 and then ends at 3.
        /// </summary>
        public override bool ChooseNumRounds(string id)
        {
            Count = 1;
            if ( id.IndexOf("AGM_65D_ONE")>-1 || 
                 id.IndexOf("LAU_117_AGM_65H")>-1  || 
                 id.IndexOf("LAU_117_AGM_65G")>-1 || 
                 id.IndexOf("LAU_88_AGM_65H")>-1 )
                Count = 1;
            if (id.IndexOf("LAU_88_AGM_65H_2") > -1 || id.IndexOf("E1A993B98452") > -1 || id.IndexOf("E1A993B98453") > -1)
                Count = 2;
            if(id.IndexOf("F5649B601308") > -1 || id.IndexOf("LAU_88_AGM_65H_3")>-1)
                Count=3;

            return true;
        }
    }//end maverick

    public class AIM9M : Missiles
    {
        public AIM9M(ushort s)
            : base(s)
        {
            NumMaxRoundsPerStation = 2;
            launcher = Launcher.LAU105;
            _typecode = "7,4,22,4";
        }

        /// <summary>
        /// Ignores n; AIM9M never sets SubTypeInt, and StringToEnum has no entry for this name.
        /// </summary>
        public override string EnumToString(ushort n)
        {
            return "AIM-9";
        }

        public override bool ChooseNumRounds(string id)
        {
            Count = 2;
            return true;
        }
    }
}
