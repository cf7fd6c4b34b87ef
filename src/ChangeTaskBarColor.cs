using UnityEngine;

/// <summary>
///   A static class that hanldes changing the color of the task bar to support it's opacity and color feature.
///   This only works in Android and a minimum SDK of 21.
/// </summary>
/// <remarks>
///   <code>
///     This is how to sue it:
///     <![CDATA[
///       if(Application.platform == RuntimePlatform.Android && AndroidVersion.SdkInt > 20) 
///       { 
///           ChangeTaskBarColor.Set(new Color32(227,52,55,255)); 
///       }
///     ]]>
///   </code>
/// </remarks>
public static class ChangeTaskBarColor
{
    private static AndroidJavaClass plugin;

    private static Turbine.Logging.ILogger Log { get; set; }

    /// <summary>
    /// Set the current task bar color.
    /// </summary>
    /// <param name="color">The current color to represent. Support opacity with A</param>
    /// <param name="title">The title of the current application.</param>
    /// <exception cref="System.NullReferenceException">Failed to insatntiate the plugin for some reason</exception>
    public static void Set(Color32 color, string title = null)
    {
        // Assigned before the version check because GetSDKVersion and the warning below both need
        // a logger.
        Log = Turbine.Logging.LogManager.GetLogger("ChangeTaskBarColor");

        // Off Android this returns -1, which is below 21, so the call logs a warning and returns
        // before any JNI class is touched.
        int sdkVersion = GetSDKVersion();
        if(sdkVersion < 21)
        {
            Log.Warn("Changing of the task bar is not supported on API levels below 21 (this devices is: {0})", sdkVersion);
            return;
        }

        if (title == null)
            title = Application.productName;

        // The Java class is created once and cached; later calls reuse it.
        CreatePluginInstance();

        if (plugin == null)
            throw new System.NullReferenceException("Could find the plugin! Is it included in the project correctly?");

        // Only r, g and b are passed on, so the alpha of the color never reaches the native side
        // even though the parameter claims opacity support.
        plugin.CallStatic("Change", (int) color.r, (int) color.g, (int) color.b, title);
    }

    private static void CreatePluginInstance()
    {
        if(plugin == null)
            plugin = new AndroidJavaClass("com.turbine.changetaskbar.ChangeTaskBar");
    }

    private static int GetSDKVersion()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            Log = Turbine.Logging.LogManager.GetLogger("ChangeTaskBarColor");
            Log.Warn("You're trying to change the task bar but you're not on an android platform!");
            return -1;
        }
        // The handle is disposed right after reading SDK_INT so no JNI reference is kept per call.
        using (AndroidJavaClass osVersion = new AndroidJavaClass("android.os.Build$VERSION"))
            return osVersion.GetStatic<int>("SDK_INT");        
    }
}
