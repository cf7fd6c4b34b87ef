/*
 * Parses an authentication result made of length-prefixed fields and hands the parts to a one-shot
 * callback. Each field is written as "count:value", and the fields are read in a fixed order: key
 * URL, signature, salt, timestamp, error. GameCenterManager creates the host object, attaches the
 * callback and calls AuthenticationResult.
 */
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

public class GameCenterAuthenticationNativeDelegate : MonoBehaviour
{

    public GameClient.GameCenterManager.GameCenterAuthCallback Callback;

    public void AuthenticationResult(string message)
    {
        // The lambda below captures and advances these locals, so each call reads the field that
        // follows the previous one.
        int index = 0;
        int nextColonIndex = 0;
        string countString = string.Empty;
        int count = 0;

        ILogger Logger = LogManager.GetLogger<GameCenterAuthenticationNativeDelegate>();

        Logger.Debug("GameCenter Authentication, message string:[{0}]", message);

        // Function to fetch and count the message
        System.Func<string> ExtractString = () =>
        {
            // Example: for "3:abc0:", the colon is found at 1, the count is 3, the value is "abc"
            // and index moves to 5. The next call then reads count 0 and returns an empty string.
            nextColonIndex = message.IndexOf(':', index);
            if (nextColonIndex == -1)
                throw new System.Exception("Invalid message received. Next divider not found.");

            // read count
            countString = message.Substring(index, nextColonIndex - index);
            // int.Parse throws on a non-numeric prefix, and Substring throws when count runs past
            // the end of the message. Both are handled by the catch below.
            count = int.Parse(countString);
            string value = message.Substring(nextColonIndex + 1, count);
            if (value.Length != count)
                throw new System.Exception(string.Format("Invalid message received! Length[{0}] != Count[{1}]", value.Length, count));

            index = nextColonIndex + 1 + count;

            return value;
        };

        string publicKeyUrl = string.Empty;
        string signature = string.Empty;
        string salt = string.Empty;
        string timestamp = string.Empty;
        string error = string.Empty;
        try
        {
            // The order of these calls sets which field each value lands in.
            publicKeyUrl = ExtractString();
            signature = ExtractString();
            salt = ExtractString();
            timestamp = ExtractString();
            error = ExtractString();

            Logger.Debug("GameCenter Authentication:\n  publicKeyUrl [{0}]\n  signature [{1}]\n  salt [{2}]\n  timestamp [{3}]\n  error [{4}]", publicKeyUrl, signature, salt, timestamp, error);
        }
        catch (System.Exception e)
        {
            Logger.Warn("GameCenter_AuthenticationPlugin::AuthenticationResult> Exception: {0}", e.Message);
            // On any parse failure the partial values are discarded and only an error string is
            // reported.
            publicKeyUrl = string.Empty;
            signature = string.Empty;
            salt = string.Empty;
            timestamp = string.Empty;
            error = "GameCenter Authentication failed.";
        }

        // Raise the callback
        if (Callback != null)
        {
            Callback(publicKeyUrl, signature, salt, timestamp, error);
            // Cleared after firing, so a callback runs at most once per attached registration.
            Callback = null;
        }
    }
}
