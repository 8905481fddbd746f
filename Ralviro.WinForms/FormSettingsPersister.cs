/*
 * Saves and restores a WinForms form's position, size and window state as registry integer values.
 * GetRegistryHelper walks from the given root through an optional settings sub-key, then the form
 * type's namespace, then the form's Name, and returns null if the helper reports a missing step.
 * The apply and save methods write or read the values only when that walk succeeds. The
 * two-argument overloads pass a null settings key, which skips the optional first step.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Ralviro.WinForms
{
    public static class FormSettingsPersister
    {
        public static void ApplyFormSettings(RegistryKey applicationSettingsRoot, String formSettingsKey, Form form)
        {
            Ralviro.Registry.RegistryHelper helper = GetRegistryHelper(applicationSettingsRoot, formSettingsKey, form, false);

            if (helper != null)
            {
                // Each value is read separately, so any one of them can be missing.
                Int32? top = helper.GetInt("Top");
                Int32? left = helper.GetInt("Left");
                Int32? width = helper.GetInt("Width");
                Int32? height = helper.GetInt("Height");
                Int32? windowState = helper.GetInt("WindowState");
 
                // Bounds are applied only when all five values are present, so partially saved
                // settings leave the form as it is.
                if (top != null
                 && left != null
                 && width != null
                 && height != null
                 && windowState != null)
                {
                    // The form is switched to Normal first, so Location and Size go to the normal
                    // window; the saved state is then reapplied, for example 2 for Maximized.
                    form.WindowState = FormWindowState.Normal;
                    form.Location = new System.Drawing.Point((int)left, (int)top);
                    form.Size = new System.Drawing.Size((int)width, (int)height);
                    form.WindowState = (FormWindowState) (int) windowState;
                }
            }
        }

        public static void ApplyFormSettings(RegistryKey formSettingsRoot, Form form)
        {
            ApplyFormSettings(formSettingsRoot, null, form);
        }
 
        public static void SaveFormSettings(RegistryKey applicationSettingsRoot, String formSettingsKey, Form form)
        {
            Ralviro.Registry.RegistryHelper helper = GetRegistryHelper(applicationSettingsRoot, formSettingsKey, form, true);

            if (helper != null)
            {
                // The real state is kept before the form is forced to Normal, so Top, Left, Width
                // and Height record the normal bounds rather than maximized or minimized ones.
                FormWindowState windowState = form.WindowState;

                form.WindowState = FormWindowState.Normal;

                helper.SetInt("Top", form.Top);
                helper.SetInt("Left", form.Left);
                helper.SetInt("Width", form.Width);
                helper.SetInt("Height", form.Height);
                // The state stored is the one from before the switch to Normal, and the next line
                // puts the form back into it.
                helper.SetInt("WindowState", (int)windowState);

                form.WindowState = windowState;
            }
        }

        public static void SaveFormSettings(RegistryKey formSettingsRoot, Form form)
        {
            SaveFormSettings(formSettingsRoot, null, form);
        }

        /// <summary>
        /// Navigates the helper one level at a time and checks Exists after each step, returning
        /// null as soon as one is false; writeable is passed on to every navigation.
        /// </summary>
        public static Ralviro.Registry.RegistryHelper GetRegistryHelper(RegistryKey applicationSettingsRoot, String formSettingsKey, Form form, Boolean writeable)
        {
            if (applicationSettingsRoot == null)
            {
                throw new ArgumentNullException("applicationSettingsRoot");
            }

            Ralviro.Registry.RegistryHelper applicationSettingsRootHelper = new Ralviro.Registry.RegistryHelper(applicationSettingsRoot);

            // A null or empty key skips this level, so the form keys sit directly under the root.
            if (!String.IsNullOrEmpty(formSettingsKey))
            {
                applicationSettingsRootHelper.NavigateToSubKey(formSettingsKey, writeable);
            }

            if (applicationSettingsRootHelper.Exists)
            {
                applicationSettingsRootHelper.NavigateToSubKey(form.GetType().Namespace, writeable);
                if (applicationSettingsRootHelper.Exists)
                {
                    applicationSettingsRootHelper.NavigateToSubKey(form.Name, writeable);

                    if (applicationSettingsRootHelper.Exists)
                    {
                        return applicationSettingsRootHelper;
                    }
                }
            }

            return null;
        }
    }
}
