/*
 * Drives two prompts across calls to Start: a request to rate the app and, when
 * iosVersionAvailable is set, a notice about an iOS version with a share option. Start keeps a
 * countdown for each prompt in Preferences. When a countdown reaches 0, Start arms a one-shot
 * Timer that shows that prompt on the main thread after delaySeconds. The rate prompt has
 * priority: the iOS countdown only moves while no timer is held. Once the user rates or closes the
 * iOS notice, that counter is set to 99999.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Utils
{
    public static class PleaseRateHandler
    {
        #region Public methods

        public static async Task ShowPleaseRateStep()
        {
            // DisplayAlert returns true for the rate button. Choosing later leaves the 4 that
            // Start stored, so the prompt comes back on the fifth following call.
            bool answer = await Application.Current.MainPage.DisplayAlert(
                                                                    String.Format(AppResources.PleaseRateHandler_Alert1Title, AppInfo.Name),
                                                                    AppResources.PleaseRateHandler_Alert1Message,
                                                                    AppResources.PleaseRateHandler_RateAction,
                                                                    AppResources.PleaseRateHandler_LaterAction);

            if (answer)
            {
                await ShowThankYouStep();
            }
        }


        public static async Task ShowThankYouStep()
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.PleaseRateHandler_Alert2Title, AppResources.PleaseRateHandler_Alert2Message, AppResources.PleaseRateHandler_OkAction);

            IPlatformSpecificUtils appUtils = DependencyService.Get<IPlatformSpecificUtils>();
            appUtils.OpenRateAppStorePage();

            // Storing 99999 as text makes Start count down through 99999 more calls before this
            // prompt can appear again.
            Preferences.Set("PleaseRateHandlerCounter", 99999.ToString());
        }

        #endregion


        #region Private methods (Handlers)

        static bool _timer_PleaseRateTimerElapsed(object sender, object tag)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowPleaseRateStep();
            });

            // Returning false stops the timer, so the prompt appears once per arming.
            return false;
        }


        static bool _timer_iOSAppAvailableTimerElapsed(object sender, object tag)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = true;

                // The notice reappears as long as the user picks share; only closing it ends the
                // loop and sets the counter.
                while (answer)
                {
                    answer = await Application.Current.MainPage.DisplayAlert(
                                                                    String.Format(AppResources.iOSAvailableHandler_Alert1Title, AppInfo.Name),
                                                                    String.Format(AppResources.iOSAvailableHandler_Alert1Message, AppInfo.Name),
                                                                    AppResources.iOSAvailableHandler_ShareAction,
                                                                    AppResources.iOSAvailableHandler_CloseAction);

                    if (answer)
                    {
                        await Share.RequestAsync(_shareText, _shareTitle);
                    }
                }

                Preferences.Set("iOSAppAvailableHandlerCounter", 99999.ToString());
            });

            return false;
        }

        #endregion


        #region Private variables

        /// <summary>
        /// Holds the timer armed by Start and stays set afterwards; it is the null check on this
        /// field that keeps the iOS countdown from running once a prompt has been armed.
        /// </summary>
        static Timer _timer;
        static string _shareTitle;
        static string _shareText;

        #endregion


        #region Internal

        public static void Start(bool iosVersionAvailable, string shareTitle, string shareText, int delaySeconds = 5)
        {
            _shareText = shareText;
            _shareTitle = shareTitle;

            // The counter holds the calls left before the prompt. Empty stores 4, values 4 down to
            // 1 are decremented, and 0 arms the timer and resets to 4. On a fresh install the
            // prompt fires on the sixth call: empty→4, 3, 2, 1, 0, fire. Stored text that isn't an
            // integer makes int.Parse throw.
            string counterString = Preferences.Get("PleaseRateHandlerCounter", string.Empty);
            int counter;

            if (!string.IsNullOrWhiteSpace(counterString))
            {
                counter = int.Parse(counterString);

                if (counter == 0)
                {
                    counter = 4;

                    _timer = new Timer();
                    _timer.TimerElapsed += _timer_PleaseRateTimerElapsed;
                    _timer.Start(TimeSpan.FromSeconds(delaySeconds));
                }
                else
                {
                    counter--;
                }
            }
            else
            {
                counter = 4;
            }

            Preferences.Set("PleaseRateHandlerCounter", counter.ToString());

            // iOS
            if (iosVersionAvailable && _timer == null)
            {
                // Same pattern as the rate countdown (empty→4, decrement, 0 arms the timer), but
                // it advances only on calls where no timer is held.
                string counterStringIos = Preferences.Get("iOSAppAvailableHandlerCounter", string.Empty);
                int counterIos;

                if (!string.IsNullOrWhiteSpace(counterStringIos))
                {
                    counterIos = int.Parse(counterStringIos);

                    if (counterIos == 0)
                    {
                        counterIos = 4;

                        _timer = new Timer();
                        _timer.TimerElapsed += _timer_iOSAppAvailableTimerElapsed;
                        _timer.Start(TimeSpan.FromSeconds(delaySeconds));
                    }
                    else
                    {
                        counterIos--;
                    }
                }
                else
                {
                    counterIos = 4;
                }

                Preferences.Set("iOSAppAvailableHandlerCounter", counterIos.ToString());
            }
        }

        #endregion
    }
}
