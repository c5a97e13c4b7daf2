using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Common.Utiles;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Shows a window in the language of the "lang" setting (a culture name such as "en" or
    /// "zh-CN"); with no setting the window keeps the texts it was built with.
    /// </summary>
    public class LanguageHelper
    {
        public static void SetLang(Form form, Type formType)
        {
            string lang = CachUtile.GetValue(CommonFileds.Language);
            if (string.IsNullOrEmpty(lang))
            {
                return;
            }
            CultureInfo culture = new CultureInfo(lang);
            // The window's other strings (Properties.Resources) follow the same language.
            Thread.CurrentThread.CurrentUICulture = culture;
            ComponentResourceManager resources = new ComponentResourceManager(formType);
            resources.ApplyResources(form, "$this", culture);
            ApplyControls(form.Controls, resources, culture);
        }

        private static void ApplyControls(Control.ControlCollection controls, ComponentResourceManager resources, CultureInfo culture)
        {
            foreach (Control control in controls)
            {
                resources.ApplyResources(control, control.Name, culture);
                ApplyControls(control.Controls, resources, culture);
            }
        }
    }
}
