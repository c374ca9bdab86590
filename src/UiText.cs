/*
 * Holds the setup program's fixed user-facing strings as constants. Several serve as prefixes or
 * format templates that the installer code combines with paths, URLs, counts and download figures,
 * so their placeholders must stay as they are.
 */
namespace CadAi.Setup
{
    internal static class UiText
    {
        public const string Title = "老王CAD AI插件 内测版";
        public const string Beta = "\u5B89\u88C5\u5411\u5BFC";
        public const string SetupSubtitle = "\u9009\u62E9\u5B89\u88C5\u4F4D\u7F6E\u548C\u8981\u52A0\u8F7D\u63D2\u4EF6\u7684 AutoCAD \u7248\u672C";
        public const string SetupFootnote = "\u5B89\u88C5\u540E\u53EF\u5728 CAD \u83DC\u5355\u680F\u6216 AICAD \u547D\u4EE4\u6253\u5F00\u9762\u677F\u3002";
        public const string StepPath = "\u786E\u8BA4\u5B89\u88C5\u76EE\u5F55";
        public const string StepCad = "\u9009\u62E9CAD\u7248\u672C";
        public const string StepFinish = "\u5B8C\u6210\u5E76\u91CD\u542FCAD";
        public const string Publisher = "老王CAD";
        public const string InstallPath = "\u5B89\u88C5\u4F4D\u7F6E";
        public const string Browse = "\u6D4F\u89C8...";
        public const string SelectCad = "\u9009\u62E9\u8981\u5B89\u88C5\u5230\u54EA\u4E9B AutoCAD";
        public const string SelectAll = "\u5168\u9009";
        public const string Clear = "\u6E05\u7A7A";
        public const string Refresh = "\u5237\u65B0";
        public const string Install = "\u5B89\u88C5";
        public const string Cancel = "\u53D6\u6D88";
        public const string SelectInstallFolder = "选择老王CAD AI插件的安装目录";
        public const string NoCadFound = "\u672A\u68C0\u6D4B\u5230 AutoCAD\uFF0C\u53EF\u5B89\u88C5\u901A\u7528\u81EA\u52A8\u52A0\u8F7D\u5305\u3002";
        /// <summary>
        /// {0} takes the number of detected AutoCAD installs.
        /// </summary>
        public const string FoundCad = "\u5DF2\u68C0\u6D4B\u5230 {0} \u4E2A AutoCAD \u7248\u672C\u3002";
        public const string NeedInstallPath = "\u8BF7\u5148\u9009\u62E9\u5B89\u88C5\u4F4D\u7F6E\u3002";
        public const string NeedCad = "\u8BF7\u9009\u62E9\u81F3\u5C11\u4E00\u4E2A AutoCAD \u7248\u672C\u3002";
        public const string CloseCadFirst = "\u5B89\u88C5\u524D\u9700\u8981\u5148\u5173\u95ED AutoCAD\uFF0C\u5426\u5219\u63D2\u4EF6 DLL \u4F1A\u88AB CAD \u5360\u7528\uFF0C\u65E0\u6CD5\u8986\u76D6\u3002";
        /// <summary>
        /// TryCopyFile appends the destination path, a CRLF and CloseCadAndRetry to this prefix.
        /// </summary>
        public const string FileLockedOrDenied = "\u6587\u4EF6\u65E0\u6CD5\u8986\u76D6\uFF1A";
        /// <summary>
        /// Appended after the destination path in both exceptions that TryCopyFile rethrows.
        /// </summary>
        public const string CloseCadAndRetry = "\u8BF7\u5173\u95ED\u6240\u6709 AutoCAD / \u5929\u6B63 CAD \u7A97\u53E3\u540E\u91CD\u8BD5\u5B89\u88C5\u3002";
        public const string Installing = "\u6B63\u5728\u5B89\u88C5...";
        /// <summary>
        /// Shown at progress 5 while the manifest is fetched.
        /// </summary>
        public const string DownloadingManifest = "\u6B63\u5728\u83B7\u53D6\u670D\u52A1\u5668\u7248\u672C...";
        /// <summary>
        /// Formatted by DownloadFile with {0} as the integer percent and {1:0.0} as KB/s with one
        /// decimal place.
        /// </summary>
        public const string DownloadingPackage = "\u6B63\u5728\u4E0B\u8F7D\u4E3B\u7A0B\u5E8F... {0}%  {1:0.0} KB/s";
        /// <summary>
        /// Reported at 58 before the zip is extracted.
        /// </summary>
        public const string ExtractingPackage = "\u6B63\u5728\u89E3\u538B\u4E3B\u7A0B\u5E8F...";
        /// <summary>
        /// Reported at 65 before the payload is copied to the install root.
        /// </summary>
        public const string CopyingFiles = "\u6B63\u5728\u5199\u5165\u5B89\u88C5\u76EE\u5F55...";
        /// <summary>
        /// Reported at 84 before trusted paths are written to the registry.
        /// </summary>
        public const string WritingTrustedPaths = "\u6B63\u5728\u5199\u5165 AutoCAD \u53EF\u4FE1\u8DEF\u5F84...";
        /// <summary>
        /// Prefixed to the primary URL in the exception thrown after every download retry has
        /// failed.
        /// </summary>
        public const string DownloadFailed = "\u4E0B\u8F7D\u5931\u8D25\uFF1A";
        /// <summary>
        /// Message of the IOException that DownloadFile throws when the response has no body
        /// stream.
        /// </summary>
        public const string DownloadNoStream = "\u670D\u52A1\u5668\u672A\u8FD4\u56DE\u6709\u6548\u4E0B\u8F7D\u5185\u5BB9\u3002";
        /// <summary>
        /// Reported at 100 once every install step has completed.
        /// </summary>
        public const string Done = "\u5B89\u88C5\u5B8C\u6210\u3002";
        public const string DoneDetail = "\u5B89\u88C5\u5B8C\u6210\u3002\u91CD\u65B0\u6253\u5F00\u9009\u4E2D\u7684 AutoCAD \u540E\u4F1A\u81EA\u52A8\u52A0\u8F7D\u63D2\u4EF6\u3002";
        public const string Failed = "\u5B89\u88C5\u5931\u8D25\u3002";
        public const string InstallFailed = "\u5B89\u88C5\u5931\u8D25\uFF1A";
        public const string Log = "\u65E5\u5FD7\uFF1A";
        /// <summary>
        /// Returned by CadInstallInfo.ToString for the fallback entry. The R20.1-R25.9 range
        /// matches the span BundleXml writes for it.
        /// </summary>
        public const string GenericCad = "\u901A\u7528 AutoCAD R20.1-R25.9";
        public const string GenericCadHint = "\u672A\u68C0\u6D4B\u5230\u5177\u4F53\u7248\u672C\u65F6\u4F7F\u7528\uFF0C\u8986\u76D6 AutoCAD 2016-2026\u3002";
        public const string UnsupportedCadHint = "\u5F53\u524D\u5185\u6D4B\u7248\u652F\u6301 AutoCAD 2016-2026\uFF0C\u8BE5\u7248\u672C\u6682\u4E0D\u652F\u6301\u3002";
        public const string UninstallTitle = "卸载 老王CAD AI插件";
        public const string UninstallPrompt = "此向导将从已安装的 AutoCAD 中移除老王CAD AI插件，并删除本地程序文件。";
        public const string UninstallConfirm = "确定要卸载老王CAD AI插件吗？";
        public const string Uninstall = "\u5378\u8F7D";
        public const string Uninstalling = "\u6B63\u5728\u5378\u8F7D...";
        public const string UninstallDone = "\u5378\u8F7D\u5B8C\u6210\u3002";
        public const string UninstallFailed = "\u5378\u8F7D\u5931\u8D25\uFF1A";
    }
}
