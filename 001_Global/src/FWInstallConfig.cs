using System.IO;
using System.Collections;
using System.Xml.Serialization;

namespace Agilent.CYVOTOR.Explorer.FirmwareInstall
{
    public class FWInstallConfig
    {
        #region Attributes
        public string m_Model;
        public int m_startMode;				// set by startup
        public int m_exitMode;              // Special exit mode: after installation that requires startup mode to do termination. 
        public string m_rootPackage;		    // name of the root package file to install, this is also a variable that hooks into the configuration file service
        public string m_rootMedia;			    // location of root media containing file (directory style program name may have different post fix)
        public string m_MediaName;              // the media path + the search name.
        public bool m_working;

        public string m_LogDir;
        public string m_OldLogDir;
        public ArrayList m_PackageList;
        public int m_exitAction;																				// exit action mask (how to cleanup after exit)

        public enum ExitStates
        {
            CANCELLED,
            ABORTED,
            SUCCESS,
            ERROR
        }

        public ExitStates m_Exit;
        public string[] m_CleanFolders;
        #endregion

        #region construction functions

        public FWInstallConfig()
        {
            m_Model = "N9912A";
            m_startMode = 60;

            m_exitMode = 1;		
            
            m_Exit = ExitStates.SUCCESS;

            m_rootPackage = null;
            m_working = false;

            m_LogDir = @"\UserData\FWInstallLog\";
            m_OldLogDir = @"\Agilent\FWInstallLog\";
            m_PackageList = new ArrayList();

            // m_CleanFolders stays null until it is set, so callers must check it before
            // iterating.
            m_CleanFolders = null;

            // Constructing a config always creates the log folder when it is missing, so an IO
            // failure there throws from the constructor. The leading backslash makes the path
            // rooted rather than relative.
            DirectoryInfo logFolder = new DirectoryInfo(m_LogDir);
            if (!logFolder.Exists)
                logFolder.Create();
        }
        #endregion
    }
}
