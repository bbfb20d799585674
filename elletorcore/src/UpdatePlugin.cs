using Autodesk.Revit.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace elletor.core
{
    /// <summary>
    /// Compares the installed version with the API's latest release. At start a newer release is
    /// announced; when Revit closes, its installer is downloaded and run, and its change log is kept
    /// so that the next start shows it once.
    /// </summary>
    public class UpdatePlugin
    {
        /// <summary>
        /// What the last check found, for the support window.
        /// </summary>
        public static string updateMsg = "";

        private static string UpdateFolder => Path.Combine(Path.GetTempPath(), "ElleTor");
        private static string ChangeLogPath => Path.Combine(UpdateFolder, "changelog.txt");

        public static void ShowUpdateChangeLog()
        {
            if (File.Exists(ChangeLogPath))
                TaskDialog.Show("Novidades do plugin ElleTor", File.ReadAllText(ChangeLogPath));
        }

        public static void DeleteChangeLog()
        {
            if (File.Exists(ChangeLogPath))
                File.Delete(ChangeLogPath);
        }

        public void CheckForUpdate(bool install)
        {
            PluginVersionUpdate latest;
            try
            {
                latest = Api.Fetch<PluginVersionUpdate>("plugin/version").GetAwaiter().GetResult();
            }
            catch
            {
                updateMsg = "Não foi possível verificar se há atualizações do plugin.";
                return;
            }
            latest.IsUpToDate = Version.Parse(latest.Version) <= Version.Parse(RevitInfo.pluginVersion);
            updateMsg = latest.IsUpToDate
                ? $"O plugin está atualizado (versão {RevitInfo.pluginVersion})."
                : $"Nova versão do plugin disponível: {latest.Version} (instalada: {RevitInfo.pluginVersion}).";
            if (latest.IsUpToDate || !latest.ShowInUI)
                return;

            var changeLog = string.Join("\n", latest.ChangeLog ?? new string[0]);
            if (!install)
            {
                TaskDialog.Show("Atualização do plugin ElleTor", updateMsg + "\nEla será instalada ao fechar o Revit.\n\n" + changeLog);
                return;
            }

            var url = latest.DownloadLinks?.FirstOrDefault(x => x.revitVersion == RevitInfo.versionNum)?.urlDownload ?? latest.ExeDownloadLink;
            var installer = Path.Combine(UpdateFolder, Path.GetFileName(new Uri(url).LocalPath));
            if (!Api.DownloadFile(url, installer))
                return;
            File.WriteAllText(ChangeLogPath, $"Versão {latest.Version}\n\n" + changeLog);
            Process.Start(installer);
        }
    }
}
