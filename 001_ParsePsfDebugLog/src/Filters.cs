/*
 * On/off flags that decide which incidents are hidden: each set flag collapses the incidents of
 * its module, and Filter_SearchNotFound hides those the last search did not match. All start
 * false, and Initialize sets them back to false.
 */
namespace ParsePsfDebugLog
{
    public class Filters
    {
        public void Initialize()
        {
            Filter_PsfFtaCom = false;
            Filter_Runtime = false;
            Filter_MfrFrf = false;
            Filter_Registry = false;
            Filter_EnvVar = false;
            Filter_DynDll = false;
            Filter_Com = false;
            Filter_SearchNotFound = false;
        }
        public bool Filter_PsfFtaCom = false;
        public bool Filter_Runtime = false;
        public bool Filter_MfrFrf = false;
        public bool Filter_Registry = false;
        public bool Filter_EnvVar = false;
        public bool Filter_DynDll = false;
        public bool Filter_Com = false;
        public bool Filter_SearchNotFound = false;
    }
}
