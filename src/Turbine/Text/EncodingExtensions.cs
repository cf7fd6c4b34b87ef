/*
 * Extension GetString that checks the encoding for null through Turbine.Guard, then calls
 * Encoding.GetString on the bytes.
 */
using System.Text;

namespace Turbine.Text
{
    public static class EncodingExtensions
    {
        public static string GetString(this Encoding encoding, byte[] bytes) 
        {
            Turbine.Guard.Argument.IsNotNull(encoding, "encoding");

            return encoding.GetString(bytes);
        }
    }
}
