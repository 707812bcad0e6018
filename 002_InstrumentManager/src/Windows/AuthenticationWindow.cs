using DigitalLoadcellConfigurator.Gui;
using InstrumentManager.Helpers;

namespace InstrumentManager.Windows
{
    /// <summary>
    /// The password dialog, signing the software session in with the password given.
    /// </summary>
    public class AuthenticationWindow : PasswordDialog
    {
        public AuthenticationWindow()
        {
            Closed += (s, e) =>
            {
                if (DialogResult == true)
                    PasswordHelper.Instance.QualifyWithPassword(Password);
            };
        }
    }
}
