/*
 * Guided bombs whose launcher follows the round count: more than one round means a TER, otherwise
 * none. LGB also carries a laser code for the Lua table, and SUU2 is a store with no station or
 * subtype.
 */
using System;
using AluminumLua;

namespace DSMS_Conf.Weapons
{
    //LGBWeapons
	public abstract class SmartBombs : Bombs
	{
        protected SmartBombs(ushort s)
            :base(s)
        {
        }
	}

	public class LGB : SmartBombs
	{
        public enum lgb : ushort
        {
            GBU12 = 35,
            GBU10
        }

        public LGB(ushort s, lgb u)
            :base(s)
        {
            SubTypeInt = (ushort)u;
            // GBU12 allows three per station and GBU10 one; IAM does the same for GBU38 and GBU31.
            NumMaxRoundsPerStation = (ushort)(u == lgb.GBU12 ? 3 : 1);

            if (u == lgb.GBU10)
                _typecode = "36,4,36,5";

            if (u == lgb.GBU12)
                _typecode = "36,4,38,5";
        }

        /// <summary>
        /// 0x0698 is 1688, the same value GetInstanceLua writes for every other store.
        /// </summary>
        private ushort _lsrcode = 0x0698;
        public ushort LsrCode { get { return _lsrcode; } set { _lsrcode = value; } }

        public override string EnumToString(ushort n)
        {
            switch ((lgb)n)
            {
                case lgb.GBU10:
                    return "GBU-10";
                case lgb.GBU12:
                    return "GBU-12";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The getter never reads the stored field: 3 rounds give TER and launcher code
        /// "47,4,102,15", while 1 round gives None and "PYLON". A value set here is stored but does
        /// not change reads.
        /// </summary>
        public override CWeapons.Launcher launcher
        {
            get
            {
                if (NumRounds > 1)
                    return Launcher.TER;
                else
                    return Launcher.None;
            }
            set
            {
                base.launcher = value;
            }
        }


        /// <summary>
        /// Only GBU12 can reach three, and only with the "3*GBU-12" marker.
        /// </summary>
        public override bool ChooseNumRounds(string id)
        {
            Count = 1;
            if (NumMaxRoundsPerStation > 1 && id.IndexOf("3*GBU-12") > -1)
                Count = 3;
            return true;
        }
       
	}

	public class IAM : SmartBombs
	{
        public enum gbu : ushort
        {
            GBU38 = 30,
            GBU31=31
        }

		public IAM(ushort s, gbu u)
            :base(s)
        {
            SubTypeInt = (ushort)u;
            NumMaxRoundsPerStation = (ushort)(u == gbu.GBU38 ? 3 : 1);

            if (u == gbu.GBU31)
                _typecode = "36,4,85,5";

            if (u == gbu.GBU38)
                _typecode = "36,4,86,5";
        }

        public override string EnumToString(ushort n)
        {
            switch ((gbu)n)
            {
                case gbu.GBU31:
                    return "GBU-31";
                case gbu.GBU38:
                    return "GBU-38";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same count-driven launcher as LGB; IAM keeps the base string ChooseNumRounds, so
        /// identifier loading gives one round and thus no launcher.
        /// </summary>
        public override CWeapons.Launcher launcher
        {
            get
            {
                if (NumRounds > 1)
                    return Launcher.TER;
                else
                    return Launcher.None;
            }
            set
            {
                base.launcher = value;
            }
        }
	}


    public class SUU2 : CWeapons
    {
        /// <summary>
        /// No station is flagged as allowed and SubTypeInt stays 0.
        /// </summary>
        public SUU2()
        {
        }
    }
}
