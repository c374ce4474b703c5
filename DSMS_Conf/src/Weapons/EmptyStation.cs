/*
 * Represents a station with nothing loaded, built through the parameterless base constructor.
 */
namespace DSMS_Conf.Weapons
{
    public class EmptyStation : CWeapons
    {
        public EmptyStation()
            : base()
        {
        }
    }
}
