/*
 * Shared application root that shows MainPage inside a navigation stack. On each start it stores
 * the first launch time once, counts launches and initializes notifications. On resume it reloads
 * the selected programs.
 */
using System;
using TvGuide.Notification;
using TvGuide.Settings;
using TvGuide.UI.Common.Pages;
using Xamarin.Forms;

namespace TvGuide
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            // DateTime.MinValue is treated as never set, so only the first start stores UtcNow.
            if (ApplicationSettings.Instance.FirstAppLaunchTime == DateTime.MinValue)
                ApplicationSettings.Instance.FirstAppLaunchTime = DateTime.UtcNow;

            ApplicationSettings.Instance.AppLaunchedCount++;

            new NotificationHandler().Init();
        }

        protected override void OnResume()
        {
            SelectedProgramsSettings.Instance.ReloadPrograms();
        }
    }
}
