/*
 * Checks a keycode: the key's characters are reversed and parsed as an integer, which passes if
 * adding it to the serial number or to a fixed instrument code gives a fixed constant.
 */
using System;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public static class Security
    {
        private static readonly int _genericSecurityCode = 5732519;
        private static readonly string _masterInstrumentCode = "1780442";

        public static bool Decrypt_Generic_Keycode(string key, string serialNumber)
        {
            // int.Parse throws on non-digit text or values outside the int range; key "123"
            // becomes 321.
            int enteredKey = int.Parse(Reverse(key));
            int snCode = int.Parse(serialNumber);

            return (((enteredKey + snCode) == _genericSecurityCode) || ((enteredKey + int.Parse(_masterInstrumentCode)) == _genericSecurityCode));
        }

        private static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}
