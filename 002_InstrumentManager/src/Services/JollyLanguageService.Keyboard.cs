using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace InstrumentManager.Services
{
    partial class JollyLanguageService
    {
        /// <summary>
        /// Builds the on-screen keyboard for the active charset: one key for each printable
        /// character of its upper half (0x80-0xFF), which a PC keyboard may not type.
        /// </summary>
        private void CreatePopupKeyboard()
        {
            if (ActiveCharset == null)
                return;

            var encoding = Encoding.GetEncoding((int)ActiveCharset.EncodingCode);
            var keys = new WrapPanel { MaxWidth = 400 };
            var upperHalf = Enumerable.Range(0x80, 0x80).Select(b => (byte)b).ToArray();
            foreach (var c in encoding.GetString(upperHalf).Where(c => !char.IsControl(c)).Distinct())
            {
                var key = new Button { Content = c.ToString(), MinWidth = 24 };
                key.Click += CharButton_Click;
                keys.Children.Add(key);
            }

            keyboardPopUp = new Popup { Child = new Border { Child = keys }, StaysOpen = true, Placement = PlacementMode.Bottom };
        }
    }
}
