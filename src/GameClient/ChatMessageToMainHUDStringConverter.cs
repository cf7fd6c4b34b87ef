/*
 * Formats a ChatMessage as a single HUD line: "[TAG] Name : Message" with an allegiance tag, or
 * "Name : Message" without one. Anything that is not a ChatMessage becomes an empty string.
 * Conversion is one-way; ConvertBack throws.
 */
using System;
using Turbine.Bindings;
using System.Globalization;

namespace GameClient
{

    public class ChatMessageToMainHUDStringConverter : IValueConverter
    {

        public ChatMessageToMainHUDStringConverter()
        { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var chatMessage = value as ChatMessage;
            if(chatMessage == null)
            {
                return string.Empty;
            }

            if(!string.IsNullOrEmpty(chatMessage.Allegiance))
            {
                return string.Format("[{0}] {1} : {2}", chatMessage.Allegiance, chatMessage.Name, chatMessage.Message);
            }

            return string.Format("{0} : {1}", chatMessage.Name, chatMessage.Message);
        }
        
		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
