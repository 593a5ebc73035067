/*
 * Keeps one shared, lazily created instance holding the install folder, the temporary folder and
 * the site details that the wizard pages bind to.
 */
using System.IO;
using Setup.Common;

namespace Setup.Manager
{
    public class SetupData
    {
        #region Declare
        private static SetupData? _Instance;
        #endregion

        #region Property
        public static SetupData Instance
        {
            get
            {
                _Instance ??= new SetupData();
                return _Instance;
            }
        }

        /// <summary>
        /// Both paths are fixed when the instance is built, from SystemVariable.Program and
        /// Profile, so those must be set before Instance is first read.
        /// </summary>
        public String ProgramInstallPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "galneLin", SystemVariable.Program, SystemVariable.Profile);
        public String ProgramInstallTempPath { get; set; } = Path.Combine(Path.GetTempPath(), "galneLin.Installer", SystemVariable.Program, SystemVariable.Profile);
        public SiteInfo SiteInfo { get; set; } = new SiteInfo();
        #endregion
    }
}
