/*
 * Every AppResources instance returns the same static Resources object, created once, through its
 * Resources property.
 */
using DSMS_UI.Resources;


namespace DSMS_UI
{
    public class AppResources
    {
        private static Resources.Resources res = new DSMS_UI.Resources.Resources();
        public Resources.Resources Resources
        {
            get
            {
                return res;
            }
        }
        
    }
}
