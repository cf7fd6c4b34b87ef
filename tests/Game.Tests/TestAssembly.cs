// Several test collections set process-wide state (ServiceProvider.Locator, the Unity player loop), so collections run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
