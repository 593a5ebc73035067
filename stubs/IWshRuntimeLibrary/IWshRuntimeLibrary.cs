// Stand-in for Interop.IWshRuntimeLibrary.dll, the COM interop assembly that Windows tools generate
// for the Windows Script Host. The installer embeds this build as its resource and calls these members
// by reflection; Save() makes the shortcut through the shell's WScript.Shell COM object by late binding.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        String TargetPath { get; set; }
        String WorkingDirectory { get; set; }
        String Description { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public IWshShortcut CreateShortcut(String PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut(String PathLink) : IWshShortcut
    {
        public String TargetPath { get; set; } = String.Empty;
        public String WorkingDirectory { get; set; } = String.Empty;
        public String Description { get; set; } = String.Empty;

        public void Save()
        {
            dynamic _Shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
            dynamic _Shortcut = _Shell.CreateShortcut(PathLink);
            _Shortcut.TargetPath = TargetPath;
            _Shortcut.WorkingDirectory = WorkingDirectory;
            _Shortcut.Description = Description;
            _Shortcut.Save();
        }
    }
}
