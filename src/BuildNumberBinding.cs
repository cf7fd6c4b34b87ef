/*
 * Copies the client's version string and environment id from ClientBootstrapper into two bindable
 * properties when the component wakes. The private setters mean these values are only set at that
 * point.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Turbine;
using Turbine.Client;

public class BuildNumberBinding : Turbine.Unity.NotificationMonoBehaviour
{
    private string buildNumber;
    public string BuildNumber
    {
        get { return buildNumber; }
        private set { SetProperty(ref buildNumber, value, "BuildNumber"); }
    }

    private string buildEnvironment;
    public string BuildEnvironment
    {
        get { return buildEnvironment; }
        private set { SetProperty(ref buildEnvironment, value, "BuildEnvironment"); }
    }

    private void Awake()
    {
        ClientBootstrapper clientBootstrapper = Turbine.ServiceProvider.Current.GetRequiredService<ClientBootstrapper>();
        BuildNumber = clientBootstrapper.Options.Version;
        BuildEnvironment = clientBootstrapper.Environment.Id;
    }
}
