/*
 * Runs the installer's work in three stages: download the launcher zip into a temp folder; extract
 * it, patch site settings into the launcher DLL and add a desktop shortcut; then register a URL
 * protocol. Run chains the stages in order. Each stage returns an AsyncStateObject instead of
 * throwing, and the first failure shows a message box and calls Rollback, which raises
 * WizardManager.Closed. On success the wizard advances a page. Status text and progress are
 * published through PropertyChanged on the single shared instance for bound UI. Paths and site
 * values are read from SetupData.Instance and SystemVariable.
 */
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Windows;
using Microsoft.Win32;
using Setup.Common;

namespace Setup.Manager
{
    public class SetupManager : INotifyPropertyChanged
    {
        #region Declare
        private static SetupManager? _Instance;

        private string _GroupStep = "";
        private string _DetailStep = "";
        private long _ProgressMaxVal = 100;
        private long _ProgressCurrentVal;

        /// <summary>
        /// Names of the zip requested from the server and of the executable inside it, which the
        /// DLL patch, shortcut and URL protocol point at. Both are fixed in the constructor.
        /// </summary>
        private string LauncherName = "";
        private string LauncherExecName = "";

        #endregion

        #region Interface

        private SetupManager()
        {            
            // Built once from SystemVariable, so later changes are not picked up. For example,
            // Program "POP" and Profile "DEV" give galneLin.POP.DEV.Launcher.zip.
            LauncherName = $"galneLin.{SystemVariable.Program}.{SystemVariable.Profile}.Launcher.zip";
            LauncherExecName = "galneLin.Launcher.exe";

            // The POP program ships a differently named launcher executable; every other program
            // uses galneLin.Launcher.exe.
            if (SystemVariable.Program == "POP")
            {
                LauncherExecName = "galneLin.POP.Launcher.exe";
            }
        }

        public static SetupManager Instance
        {
            get
            {
                _Instance ??= new SetupManager();
                return _Instance;
            }
        }

        /// <summary>
        /// Returns at once because Run is async void. The caller learns the outcome only through
        /// the wizard page change or the Closed event.
        /// </summary>
        public void Start()
        {
            Run();
        }



        #endregion


        /// <summary>
        /// Stages must run in this order because each depends on the previous one. Extraction needs
        /// the downloaded zip, and the shortcut and protocol point at the extracted executable.
        /// </summary>
        private async void Run()
        {
            AsyncStateObject _ResultState = new AsyncStateObject();

            SetupSequence = SetupSequence.Step1; //Step1 (Download) = 다운로드
            _ResultState = await DownloadNewSetupFiles();
            // A failure shows the captured exception's message, calls Rollback and skips the
            // remaining stages.
            if (_ResultState.IsSuccess == false)
            {
                MessageBox.Show(string.Format("설치 파일 다운로드중 오류가 발생하였습니다.\r\n{0}", _ResultState.Exception?.Message), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                await Rollback();
                return;
            }

            SetupSequence = SetupSequence.Step2; //Step2 (Install) = 설치
            _ResultState = await InstallClientFiles();
            if (_ResultState.IsSuccess == false)
            {
                MessageBox.Show(string.Format("프로그램 설치시 오류가 발생하였습니다.\r\n{0}", _ResultState.Exception?.Message), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                await Rollback();
                return;
            }

            SetupSequence = SetupSequence.Step3; //Step3 (Install) = 설치 완료 처리
            _ResultState = await InstallCompleteProcess();
            if (_ResultState.IsSuccess == false)
            {
                MessageBox.Show(string.Format("설치 마무리중 오류가 발생하였습니다.\r\n{0}", _ResultState.Exception?.Message), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                await Rollback();
                return;
            }

            // Reached only when all three stages succeed.
            WizardManager.Instance.NextPage();

        }

        /// <summary>
        /// Recreates the temp folder empty, then downloads each listed file into it. A failed
        /// download is turned into an exception so the catch reports it, like any I/O error, as
        /// IsSuccess false with the exception attached.
        /// </summary>
        private async Task<AsyncStateObject> DownloadNewSetupFiles()
        {
            AsyncStateObject _ReturnObject = new AsyncStateObject();
            try
            {
                // Deleting and recreating ensures no leftover file from an earlier attempt is
                // extracted later.
                if (Directory.Exists(SetupData.Instance.ProgramInstallTempPath) == false) Directory.CreateDirectory(SetupData.Instance.ProgramInstallTempPath);
                else
                {
                    Directory.Delete(SetupData.Instance.ProgramInstallTempPath, true);
                    Directory.CreateDirectory(SetupData.Instance.ProgramInstallTempPath);
                }

                // Only the launcher zip is fetched, so the loop runs once and ProgressCurrentVal
                // rises by one.
                String[] FilesName = [LauncherName];

                GroupStep = "업데이트를 검색&다운로드 중입니다.";
                DetailStep = "";

                foreach (String Filename in FilesName)
                {
                    DetailStep = Filename;
                    if (await DownSetupResource(Filename, Path.Combine(SetupData.Instance.ProgramInstallTempPath, Filename)) == false)
                    {
                        throw new Exception("설치 파일을 다운로드하지 못하였습니다: " + Filename);
                    }
                    ProgressCurrentVal++;
                }

                _ReturnObject.IsSuccess = true;
            }
            catch (Exception exp)
            {
                _ReturnObject.IsSuccess = false;
                _ReturnObject.Exception = exp;
            }

            return _ReturnObject;
        }

        /// <summary>
        /// Extracts the zip into the install folder, deletes the zip, patches the launcher DLL,
        /// then makes the shortcut. CreateSiteInfo must follow extraction because it edits a file
        /// that only exists afterwards.
        /// </summary>
        private async Task<AsyncStateObject> InstallClientFiles()
        {
            AsyncStateObject _ReturnObject = new AsyncStateObject();
            try
            {
                GroupStep = "Program을 설치하고 있습니다.";
                DetailStep = "설치 파일을 추출중 입니다.";


                // A missing zip, or a false result from FileUnZipAsync, is turned into an
                // exception so Run gets a message to show.
                if (File.Exists(Path.Combine(SetupData.Instance.ProgramInstallTempPath, LauncherName)) == false)
                {
                    throw new Exception("Launcer 추출중 오류가 발생하였습니다.");
                }

                if (await FileUnZipAsync(Path.Combine(SetupData.Instance.ProgramInstallTempPath, LauncherName), SetupData.Instance.ProgramInstallPath) == false)
                {
                    throw new Exception("Launcher 압축 해제중 오류가 발생하였습니다.");
                }
                if (File.Exists(Path.Combine(SetupData.Instance.ProgramInstallTempPath, LauncherName)))
                {
                    File.Delete(Path.Combine(SetupData.Instance.ProgramInstallTempPath, LauncherName));
                }

                CreateSiteInfo();

                DetailStep = "설정 파일을 업데이트 중입니다.";

                MakeShortcut();
                _ReturnObject.IsSuccess = true;

                return _ReturnObject;
            }
            catch (Exception exp)
            {
                _ReturnObject.IsSuccess = false;
                _ReturnObject.Exception = exp;

                return _ReturnObject;
            }
        }

        /// <summary>
        /// Writes the server-provided site values into the extracted launcher DLL by finding four
        /// fixed placeholder byte sequences and overwriting each in place. The file is read whole,
        /// patched in memory and written back, so its size and all other bytes are unchanged. A
        /// missing placeholder makes Find throw, which fails the install stage.
        /// </summary>
        private void CreateSiteInfo()
        {
            try
            {
                string _ExecuteFullFilename = Path.Combine(SetupData.Instance.ProgramInstallPath, LauncherExecName);
                var _ExecFileInfo = new FileInfo(_ExecuteFullFilename);
                // The DLL shares the executable's base name. For example, galneLin.Launcher.exe
                // has Extension .exe and becomes galneLin.Launcher.dll.
                string _ExecuteDllFilename = _ExecuteFullFilename.Replace(_ExecFileInfo.Extension, ".dll");

                // The reader and stream are closed before the file is rewritten at the end.
                FileStream? _LauncherSrcStream = new FileStream(_ExecuteDllFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                BinaryReader? _LauncherSrcReader = new BinaryReader(_LauncherSrcStream, System.Text.Encoding.UTF8);

                var _LauncherSrcContent = _LauncherSrcReader.ReadBytes((int)_LauncherSrcStream.Length);

                _LauncherSrcReader.Close();
                _LauncherSrcStream.Close();

                // Values and placeholders are compared as UTF-8 bytes, so all lengths below are
                // byte counts.
                byte[] _URLContent = System.Text.Encoding.UTF8.GetBytes(SetupData.Instance.SiteInfo.BaseURL);
                byte[] _URLLiteral = System.Text.Encoding.UTF8.GetBytes("{URLSTART0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000URLEND}");
                byte[] _ProgramContent = System.Text.Encoding.UTF8.GetBytes(SetupData.Instance.SiteInfo.Program);
                byte[] _ProgramCodeLiteral = System.Text.Encoding.UTF8.GetBytes("{PROGRAMSTART00000000000000000000PROGRAMEND}");
                byte[] _ProfileContent = System.Text.Encoding.UTF8.GetBytes(SetupData.Instance.SiteInfo.Profile);
                byte[] _ProfileLiteral = System.Text.Encoding.UTF8.GetBytes("{PROFILESTART00000000000000000000PROFILEEND}");
                byte[] _SiteNameContent = System.Text.Encoding.UTF8.GetBytes(SetupData.Instance.SiteInfo.SiteName);
                byte[] _SiteNameLiteral = System.Text.Encoding.UTF8.GetBytes("{SITENAMETART00000000000000000000SITENAMEEND}");

                #region 바이너리 찾고 교체하기
                // Stops at the first offset where the placeholder matches. If none matches, Find
                // throws once too few bytes remain, so Index never runs past the end.
                int Index = 0;
                for (Index = 0; Index < _LauncherSrcContent.Length; Index++)
                {
                    if (Find(_LauncherSrcContent, _URLLiteral, Index) == true) break;
                }

                // Copies the value over the placeholder and zero-fills the rest, keeping the
                // placeholder's length. For example, a 20-byte URL fills the first 20 bytes and
                // the remainder becomes 0x00. A longer value is cut to the placeholder's length.
                for (int i = 0; i < _URLLiteral.Length; i++)
                {
                    if (i < _URLContent.Length)
                    {
                        _LauncherSrcContent[Index + i] = _URLContent[i];
                    }
                    else
                    {
                        _LauncherSrcContent[Index + i] = 0x00;
                    }
                }
                #endregion

                #region Site Name
                // The same search-and-fill is used for the site name, profile and program. Each
                // search restarts at offset 0.
                for (Index = 0; Index < _LauncherSrcContent.Length; Index++)
                {
                    if (Find(_LauncherSrcContent, _SiteNameLiteral, Index) == true) break;
                }

                for (int i = 0; i < _SiteNameLiteral.Length; i++)
                {
                    if (i < _SiteNameContent.Length)
                    {
                        _LauncherSrcContent[Index + i] = _SiteNameContent[i];
                    }
                    else
                    {
                        _LauncherSrcContent[Index + i] = 0x00;
                    }
                }
                #endregion

                #region Profile
                for (Index = 0; Index < _LauncherSrcContent.Length; Index++)
                {
                    if (Find(_LauncherSrcContent, _ProfileLiteral, Index) == true) break;
                }

                for (int i = 0; i < _ProfileLiteral.Length; i++)
                {
                    if (i < _ProfileContent.Length)
                    {
                        _LauncherSrcContent[Index + i] = _ProfileContent[i];
                    }
                    else
                    {
                        _LauncherSrcContent[Index + i] = 0x00;
                    }
                }
                #endregion

                #region Program
                for (Index = 0; Index < _LauncherSrcContent.Length; Index++)
                {
                    if (Find(_LauncherSrcContent, _ProgramCodeLiteral, Index) == true) break;
                }

                for (int i = 0; i < _ProgramCodeLiteral.Length; i++)
                {
                    if (i < _ProgramContent.Length)
                    {
                        _LauncherSrcContent[Index + i] = _ProgramContent[i];
                    }
                    else
                    {
                        _LauncherSrcContent[Index + i] = 0x00;
                    }
                }
                #endregion

                try
                {
                    File.WriteAllBytes(_ExecuteDllFilename, _LauncherSrcContent);
                }
                catch
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports whether FindBytes occur in Source exactly at SourceIndex, stopping at the first
        /// mismatching byte. If the window would run past the end, it throws rather than returning
        /// false, which ends the callers' scans. For a 10-byte source and a 4-byte pattern, offsets
        /// 0 to 6 are checked and offset 7 throws.
        /// </summary>
        private bool Find(byte[] Source, byte[] FindBytes, int SourceIndex)
        {
            var _ReturnValue = true;
            if (SourceIndex + FindBytes.Length > Source.Length) throw new Exception("Launcher 설정 위치를 찾을 수 없습니다.");
            for (int i = 0; i < FindBytes.Length; i++)
            {
                if (Source[SourceIndex + i] != FindBytes[i])
                {
                    _ReturnValue = false;
                    break;
                }
            }
            return _ReturnValue;
        }

        /// <summary>
        /// Registers a URL scheme under HKEY_CLASSES_ROOT that opens the launcher with the whole
        /// link as its argument (%1). The name is SiteName-Program, with -Profile added only for
        /// DEV. For example, site A, program POP and profile DEV give A-POP-DEV; any other profile
        /// gives A-POP.
        /// </summary>
        private void RegURLScheme()
        {
            string name = $"{SetupData.Instance.SiteInfo.SiteName}-{SetupData.Instance.SiteInfo.Program}";
            if(SetupData.Instance.SiteInfo.Profile == "DEV")
            {
                name += $"-{SetupData.Instance.SiteInfo.Profile}";
            }

            using (RegistryKey _Key = Registry.ClassesRoot.CreateSubKey(name))
            {
                // The empty "URL Protocol" value is what marks the key as a URL scheme for
                // Windows.
                _Key.SetValue("", $"URL:{name} Protocol");
                _Key.SetValue("URL Protocol", "");

                using (RegistryKey iconKey = _Key.CreateSubKey("DefaultIcon"))
                {
                    iconKey.SetValue("", "\"" + Path.Combine(SetupData.Instance.ProgramInstallPath, LauncherExecName) + "\",1");

                    using (RegistryKey commandKey = _Key.CreateSubKey(@"shell\open\command"))
                    {
                        commandKey.SetValue("", "\"" + Path.Combine(SetupData.Instance.ProgramInstallPath, LauncherExecName) + "\" \"%1\"");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a desktop .lnk pointing at the launcher. The Windows Script Host interop
        /// assembly is loaded from an embedded resource and used only through reflection.
        /// CreateShortcut returns the shortcut object, its properties are set, and Save writes the
        /// file.
        /// </summary>
        private void MakeShortcut()
        {
            using var reader = new BinaryReader(Application.GetResourceStream(new Uri("/galneLin.Installer;component/Resources/Interop.IWshRuntimeLibrary.dll", UriKind.Relative)).Stream);

            System.Reflection.Assembly _LoadAssembly = System.Reflection.Assembly.Load(reader.ReadBytes((int)reader.BaseStream.Length));
            if (_LoadAssembly == null) throw new Exception("Assembly Load Error");

            var _ShellInstance = _LoadAssembly.CreateInstance("IWshRuntimeLibrary.WshShellClass");

            // The file name is site, program and profile separated by spaces. For example, site A
            // with POP and DEV gives "A POP DEV.lnk".
            string _URLTitle = string.Format("{0} {1} {2}.lnk", SetupData.Instance?.SiteInfo.SiteName, SystemVariable.Program, SystemVariable.Profile);
            var _Shortcut = _ShellInstance?.GetType()?.GetMethod("CreateShortcut")?.Invoke(_ShellInstance, new object[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), _URLTitle) });

            // If any reflected type, property or method lookup returns null, the ?. chain skips
            // that call without failing.
            var _ShortcutType = _LoadAssembly.GetType("IWshRuntimeLibrary.IWshShortcut");

            _ShortcutType?.GetProperty("TargetPath")?.SetValue(_Shortcut, Path.Combine(SetupData.Instance?.ProgramInstallPath ?? string.Empty, LauncherExecName));
            _ShortcutType?.GetProperty("WorkingDirectory")?.SetValue(_Shortcut, SetupData.Instance?.ProgramInstallPath);
            _ShortcutType?.GetProperty("Description")?.SetValue(_Shortcut, $"{SetupData.Instance?.SiteInfo.SiteName} {SystemVariable.Program}");
            _ShortcutType?.GetMethod("Save")?.Invoke(_Shortcut, null);

        }

        /// <summary>
        /// Sets progress to 1 of 1 and registers the URL protocol. A registry failure comes back as
        /// IsSuccess false. The work runs synchronously and is wrapped in a completed task.
        /// </summary>
        private async Task<AsyncStateObject> InstallCompleteProcess()
        {
            AsyncStateObject AsyncState = new AsyncStateObject();

            try
            {
                GroupStep = "설치 정보를 업데이트 중에 있습니다.";
                DetailStep = "";
                ProgressMaxVal = 1;
                ProgressCurrentVal = 1;

                RegURLScheme();

                AsyncState.IsSuccess = true;
            }
            catch (Exception exp)
            {
                AsyncState.IsSuccess = false;
                AsyncState.Exception = exp;
            }


            return await Task.FromResult(AsyncState);
        }

        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {

            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);

            var dirs = dir.GetDirectories();
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Extracts every entry under extractPath, setting the progress maximum to the entry count
        /// and advancing it per entry. It runs synchronously, and any exception, including the path
        /// check below, yields false.
        /// </summary>
        private Task<bool> FileUnZipAsync(String ZipPath, String extractPath)
        {
            try
            {
                using (ZipArchive _Archive = ZipFile.OpenRead(ZipPath))
                {
                    this.ProgressMaxVal = _Archive.Entries.Count;
                    this.ProgressCurrentVal = 0;

                    if (Directory.Exists(extractPath) == false) Directory.CreateDirectory(extractPath);

                    string extractFullPath = Path.GetFullPath(extractPath);
                    // The trailing separator keeps the prefix test exact: without it, C:\App would
                    // also accept C:\AppX\file.
                    if (Path.EndsInDirectorySeparator(extractFullPath) == false) extractFullPath += Path.DirectorySeparatorChar;

                    foreach (ZipArchiveEntry entry in _Archive.Entries)
                    {
                        String destinationPath = Path.Combine(extractPath, entry.FullName);
                        destinationPath = destinationPath.Replace('/', '\\');

                        // Rejects entries whose resolved path leaves the target folder. For
                        // example, an entry named ../x.dll resolves beside extractPath, not under
                        // it.
                        if (Path.GetFullPath(destinationPath).StartsWith(extractFullPath, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            throw new IOException("Entry is outside the target directory: " + entry.FullName);
                        }

                        this.ProgressCurrentVal++;
                        this.DetailStep = destinationPath;

                        // An entry ending in a separator has no file name and stands for a folder,
                        // so only the folder is created.
                        if (Path.GetFileName(destinationPath).Length == 0)
                        {
                            if (Directory.Exists(destinationPath) == false) Directory.CreateDirectory(destinationPath);
                        }
                        else
                        {
                            // Parent folders are created first because a file entry may come
                            // without its folder entry. Existing files are overwritten.
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                            entry.ExtractToFile(destinationPath, true);
                        }
                    }
                }

                return Task.FromResult(true);
            }
            catch
            {
                return Task.FromResult(false);
            }

        }

        /// <summary>
        /// Only resets the status display and raises WizardManager.Closed through OnClose.
        /// Listeners of that event decide what follows.
        /// </summary>
        private async Task Rollback()
        {
            GroupStep = "설치를 Rollback중입니다.";
            ProgressMaxVal = 1;
            ProgressCurrentVal = 0;

            WizardManager.Instance.OnClose();

            await Task.Delay(1);
        }

        #region Property

        /// <summary>
        /// Each setter below raises PropertyChanged with its property name even when the value is
        /// unchanged, so bound labels and the progress bar refresh on every write. SetupSequence
        /// raises none.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        public string GroupStep
        {
            get { return _GroupStep; }
            set
            {
                _GroupStep = value;
                OnPropertyChanged("GroupStep");
            }
        }

        public string DetailStep
        {
            get { return _DetailStep; }
            set
            {
                _DetailStep = value;
                OnPropertyChanged("DetailStep");
            }
        }

        public long ProgressMaxVal
        {
            get { return _ProgressMaxVal; }
            set { _ProgressMaxVal = value; OnPropertyChanged("ProgressMaxVal"); }
        }

        public long ProgressCurrentVal
        {
            get { return _ProgressCurrentVal; }
            set
            {
                _ProgressCurrentVal = value;
                OnPropertyChanged("ProgressCurrentVal");
            }
        }

        public SetupSequence SetupSequence { get; set; }

        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }


        #endregion

        #region Services
        /// <summary>
        /// Downloads one resource by name and streams it to DownFullPath in 1 KB chunks. A
        /// non-success status, network error or file error is caught and returned as false. True
        /// means the whole body was written.
        /// </summary>
        private async Task<Boolean> DownSetupResource(String filename, String DownFullPath)
        {
            string url = SystemVariable.BaseURL + "/api/Installer/LauncherDownload?TargetFileName=" + filename;

            try
            {
                using (var client = HttpClientFactory.CreateHttpClient())
                using (var response = await client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();

                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    var canReportProgress = totalBytes != -1;

                    // The old file is deleted first because OpenOrCreate alone would keep stale
                    // trailing bytes if the old file were longer.
                    if (File.Exists(DownFullPath)) File.Delete(DownFullPath);

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(DownFullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 1024, true))
                    {
                        var buffer = new byte[1024];
                        long totalRead = 0;
                        int read;

                        while ((read = await contentStream.ReadAsync(buffer.AsMemory(0, buffer.Length))) > 0)
                        {
                            await fileStream.WriteAsync(buffer.AsMemory(0, read));
                            totalRead += read;

                            if (canReportProgress)
                            {
                                var progress = (totalRead * 100) / totalBytes;
                            }
                        }

                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
