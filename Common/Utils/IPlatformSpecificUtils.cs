/*
 * Declares the per-platform services that shared code resolves at run time. PleaseRateHandler, for
 * example, gets it from DependencyService to open the store rating page.
 */
using System;
using Xamarin.Forms;

namespace Common.Utils
{
    public interface IPlatformSpecificUtils
    {
        #region Methods

        bool AddCalendarAppointment(string title, string description, DateTime startTime, DateTime stopTime);
        void OpenRateAppStorePage();
        Size MeasureTextSize(string text, double width, double fontSize, string fontName = null);

        #endregion
    }
}
