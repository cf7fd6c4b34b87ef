namespace GameClient
{
    /// <summary>
    /// Panel constants of the world views: NullPanelType is the panel type a panel stack shows when
    /// no panel is open.
    /// </summary>
    public static class LinearWorldPanelCatalog
    {
        public const PanelType NullPanelType = PanelType.None;
    }
}
