using System.Globalization;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;

namespace StartupShell.Properties 
{
    internal class Resources
    {
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals( _resMgr, null))
                {
                    ResourceManager manager = new ResourceManager("StartupShell.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = manager;
                }
                return _resMgr;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resCulture;
            }
            set
            {
                _resCulture = value;
            }
        }
        
        #region Member
        private static ResourceManager _resMgr;

        private static System.Globalization.CultureInfo _resCulture;
        #endregion
    }
}
