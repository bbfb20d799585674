/*
 * Shows account-status dialogs to the logged-in user, reading LoginResponse.User and the persisted
 * settings lastDayExhibited and stopNotification. Each notifier returns early when
 * stopNotification is set or something was already shown today. When a notifier shows a dialog, it
 * stamps lastDayExhibited with the current time and saves the settings. The notifiers therefore
 * share one once-per-day limit: after any of them fires, the others stay silent until the date
 * changes. Text notices are built as GenericMessageData and shown through ShowGenericMessage.
 */
using Autodesk.Revit.UI;
using elletor.core.Components;
using Newtonsoft.Json;
using System;

namespace elletor.core
{
    /// <summary>
    /// Maps the JSON keys "version" and "urlDownload" to properties of the same names.
    /// </summary>
    public class DownloadLink
    {
        [JsonProperty("version")]
        public int version { get; set; }

        [JsonProperty("urlDownload")]
        public string urlDownload { get; set; }
    }

    /// <summary>
    /// Content handed to the GenericMessage dialog: two texts, a button label and the action tied
    /// to that button, such as ShowPremiumWindow or the empty Exit.
    /// </summary>
    public class GenericMessageData
    {
        public string MainText { get; set; }
        public string SecondaryText { get; set; }
        public string ButtonName { get; set; }
        public Action ButtonClick { get; set; }
    }
    public class NotificationManager
    {
        public static void NotifyTrialDaysLeft()
        {
            // TimeSpan.Days truncates toward zero, so 2 days 20 hours shows as 2, and a trial that
            // ended 4 days 23 hours ago gives -4.
            var timeLeft = LoginResponse.User.FreeTrialEndDateBR - DateTime.Now;

            GenericMessageData generic;

            if (Properties.Settings.Default?.lastDayExhibited.Date == DateTime.Now.Date || Properties.Settings.Default.stopNotification)
            {
                return;
            }

            if (LoginResponse.User.FreeTrial)
            {
                generic = new GenericMessageData
                {
                    MainText =  timeLeft.Days + " DIA(S) DE TESTE GRÁTIS\nRESTANTE(S)",
                    SecondaryText = $"Faltam {timeLeft.Days} dias, {timeLeft.Hours} horas e {timeLeft.Minutes} minutos para o período de teste grátis do plugin acabar. Faça upgrade para conta premium para continuar a utilizar todas as ferramentas do plugin!",
                    ButtonName = "QUERO ME TORNAR PREMIUM",
                    ButtonClick = ShowPremiumWindow
                };
                Properties.Settings.Default.lastDayExhibited = DateTime.Now;
                Properties.Settings.Default.Save();
                ShowGenericMessage(generic);
            }
            else if (timeLeft.Days > -5)
            {
                // Reached when FreeTrial is false; the notice appears while Days is above -5, so a
                // value of -4 shows it and -5 does not.
                generic = new GenericMessageData
                {
                    MainText = "SEU PERÍODO DE TESTE GRÁTIS ACABOU",
                    SecondaryText =
                        "Sua conta será revertida automaticamente para uma conta grátis. Você ainda será capaz de utilizar as ferramentas gratuitas do plugin. Faça upgrade para conta premium para continuar a utilizar todas as funcionalidades do plugin!",
                    ButtonName = "QUERO ME TORNAR PREMIUM",
                    ButtonClick = ShowPremiumWindow
                };
                Properties.Settings.Default.lastDayExhibited = DateTime.Now;
                Properties.Settings.Default.Save();
                ShowGenericMessage(generic);
            }

        }

        public static void NotifyPremiumDaysLeft()
        {

            if (Properties.Settings.Default?.lastDayExhibited.Date == DateTime.Now.Date || Properties.Settings.Default.stopNotification)
            {
                return;
            }

            var timeLeft = LoginResponse.User.PremiumEndDateBR - DateTime.Now;

            // Days <= 3 includes zero and negative values, so the notice keeps appearing, once per
            // day, after the end date has passed.
            if (LoginResponse.User.IsPremium && timeLeft.Days <= 3)
            {
                var generic = new GenericMessageData
                {
                    MainText = timeLeft.Days + " DIAS PARA RENOVAÇÃO AUTOMÁTICA DA CONTA PREMIUM",
                    SecondaryText =
                        $"Faltam {timeLeft.Days} dias, {timeLeft.Hours} horas e {timeLeft.Minutes} minutos para renovação automática da sua conta premium. Edite as configurações na página do usuário.",
                    ButtonName = "OK",
                    ButtonClick = Exit
                };
                Properties.Settings.Default.lastDayExhibited = DateTime.Now;
                Properties.Settings.Default.Save();
                ShowGenericMessage(generic);
            }

        }

        public static void NotifyNotActiveAccount()
        {
            if (Properties.Settings.Default.lastDayExhibited.Date == DateTime.Now.Date || Properties.Settings.Default.stopNotification)
            {
                return;
            }

            if (!LoginResponse.User.IsActive)
            {
                Properties.Settings.Default.lastDayExhibited = DateTime.Now;
                Properties.Settings.Default.Save();
                // The stamp is saved before the login window opens, so the day counts as notified
                // whatever the user does there.
                var loginWindow = new LoginPage();
                loginWindow.ShowDialog();
            }

        }

        public static void NotifyNotPremiumAccount()
        {

            if (Properties.Settings.Default?.lastDayExhibited == null )
            {
                var becomePremiumWindow = new BecomePremiumWindow();
                becomePremiumWindow.ShowDialog();
            }


            if (Properties.Settings.Default.lastDayExhibited.Date == DateTime.Now.Date || Properties.Settings.Default.stopNotification)
            {
                return;
            }



            if (!LoginResponse.User.IsPremium && !LoginResponse.User.FreeTrial)
            {
                var becomePremiumWindow = new BecomePremiumWindow();
                becomePremiumWindow.ShowDialog();
            }
            
            // Stamped whenever the early return is passed, even if no window was shown, which
            // silences the other notifiers for the rest of the day.
            Properties.Settings.Default.lastDayExhibited = DateTime.Now;
            Properties.Settings.Default.Save();

        }
        public static void ShowGenericMessage(GenericMessageData data)
        {
            // Any exception from creating or showing the dialog is swallowed, so a failing notice
            // does not reach the caller.
            try
            {
                GenericMessage generic = new GenericMessage(data);
                generic.ShowDialog();
            }
            catch { }
        }

        public static void ShowPremiumWindow()
        {
            var becomePremiumWindow = new BecomePremiumWindow();
            becomePremiumWindow.ShowDialog();
        }

        public static void ShowLoginWindow()
        {
            var loginWindow = new LoginPage();
            loginWindow.ShowDialog();
        }


        /// <summary>
        /// Empty action, used as ButtonClick for the OK button of the premium renewal notice.
        /// </summary>
        public static void Exit()
        {

        }
    }
}
