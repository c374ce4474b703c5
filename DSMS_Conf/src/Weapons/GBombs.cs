/*
 * Bomb classes built by GetWeaponType. Each constructor sets the subtype number and the
 * per-station maximum, and most subtypes also set a four-part type code that GetInstanceLua reads.
 * ClusterBombs also turns a height setting into an index for the Lua table, and DumbBombs reads
 * its round count from a loadout identifier.
 */
using System;

namespace DSMS_Conf.Weapons
{
	public abstract class Bombs : CWeapons
	{
        protected Bombs(ushort s)
            :base(s)
        {
        }

	}

	public class ClusterBombs : Bombs
    {
        public enum CBU : ushort
        {
            /// <summary>
            /// Values 10–15; CBU89 and CBU104 get no type code below and keep "0,0,0,0".
            /// </summary>
            CBU87 = 10,
            CBU89,
            CBU97,
            CBU103,
            CBU104,
            CBU105
        }

        public ClusterBombs(ushort s, CBU c)
            : base(s)
        {
            SubTypeInt = (ushort)c;
            NumMaxRoundsPerStation = 1;

            if (c == DSMS_Conf.Weapons.ClusterBombs.CBU.CBU97)
                _typecode = "38,4,35,5";

            if (c == DSMS_Conf.Weapons.ClusterBombs.CBU.CBU87)
                _typecode = "38,4,77,5";

            if (c == DSMS_Conf.Weapons.ClusterBombs.CBU.CBU103)
                _typecode = "38,4,88,5";

            if (c == DSMS_Conf.Weapons.ClusterBombs.CBU.CBU105)
                _typecode = "38,4,87,5";
        }

        public override string EnumToString(ushort n)
        {
            switch ((CBU)n)
            {
                case CBU.CBU87:
                    return "CBU-87";
                case CBU.CBU89:
                    return "CBU-89";
                case CBU.CBU97:
                    return "CBU-97";
                case CBU.CBU103:
                    return "CBU-103";
                case CBU.CBU104:
                    return "CBU-104";
                case CBU.CBU105:
                    return "CBU-105";
                default:
                    return null;
            }
        }


        private ushort _hof;
        /// <summary>
        /// The setter turns the ten listed heights 300–3000 into indexes 0–9, e.g. 1800 becomes 6.
        /// Any other value, including an index already in range, is stored unchanged, then copied
        /// into raw_data["hof"] unless raw_data is nil.
        /// </summary>
        public ushort HOF
        {
            get
            {
                return _hof; 
            }
            set
            {
                switch (value)
                {
                    case 300:
                        _hof = 0;
                        break;
                    case 500:
                        _hof = 1;
                        break;
                    case 700:
                        _hof = 2;
                        break;
                    case 900:
                        _hof = 3;
                        break;
                    case 1200:
                        _hof = 4;
                        break;
                    case 1500:
                        _hof = 5;
                        break;
                    case 1800:
                        _hof = 6;
                        break;
                    case 2200:
                        _hof = 7;
                        break;
                    case 2600:
                        _hof = 8;
                        break;
                    case 3000:
                        _hof = 9;
                        break;
                    default:
                        _hof = value;
                        break;
                }
                if (!raw_data.IsNil)
                    raw_data["hof"] = _hof;
            }
        }


    }//end ClusterBombs

	public class DumbBombs : Bombs
	{
        public enum MKSeries : ushort
        {
            MK82 = 40,
            MK84,
            MK82A
        }

        public DumbBombs(ushort s, MKSeries u)
            : base(s)
        {
            SubTypeInt = (ushort)u;            
            // MK84 allows one round per station, MK82 and MK82A three each.
            NumMaxRoundsPerStation = (ushort)( u == MKSeries.MK84 ? 1 : 3);

            if (u == MKSeries.MK82A)
                _typecode = "9,4,75,5";

            if (u == MKSeries.MK82)
                _typecode = "9,4,31,5";

            if (u == MKSeries.MK84)
                _typecode = "9,4,33,5";
        }

        public override string EnumToString(ushort n)
        {
            switch ((MKSeries)n)
            {
                case MKSeries.MK82:
                    return "MK-82";
                case MKSeries.MK82A:
                    return "MK-82AIR";
                case MKSeries.MK84:
                    return "MK-84";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Three rounds only when the subtype allows more than one and the identifier carries a
        /// triple marker, so an MK84 always ends with one.
        /// </summary>
        public override bool ChooseNumRounds(string id)
        {
            Count = 1;
            if (NumMaxRoundsPerStation > 1)
            {
                if (id.IndexOf("93B941AB11CF") > -1 || id.IndexOf("3*Mk-82AIR") > -1)
                    Count = 3;
            }

            return true;
        }
	}

}
