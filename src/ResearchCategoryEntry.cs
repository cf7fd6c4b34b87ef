/*
 * A bindable entry for one research tech category in a list, with a highlight flag and a command
 * that opens the research tree focused on this category.
 */
using Turbine;
using Turbine.ComponentModel;
using GameShared;

public class ResearchCategoryEntry : NotificationObject
{
    private GameShared.TechCategory researchCategory;
    public GameShared.TechCategory ResearchCategory
    {
        get { return researchCategory; } 
        set { SetProperty(ref researchCategory, value); }
    }

    private ICommand selectCategoryCommand;
    public ICommand SelectCategoryCommand{ get { return this.selectCategoryCommand ?? (this.selectCategoryCommand = new RelayCommand(arg => SelectCategory())); } }

    /// <summary>
    /// The focus is set on ResearchModel before the panel is pushed, so the tree panel, which uses
    /// that model as its data context, opens on this category.
    /// </summary>
    void SelectCategory()
    {
        GameClient.ResearchModel.Current.FocusResearchCategory = this.ResearchCategory;
        GameClient.PanelOptions panelOpts = new GameClient.PanelOptions();
        panelOpts.panelType = GameClient.PanelType.ResearchTreePanel;
        panelOpts.DataContext = GameClient.ResearchModel.Current;
        ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.PushPanelDeferred(panelOpts);
    }

    private bool highlight;
    public bool Highlight {get{return this.highlight;} set{SetProperty(ref this.highlight, value);}}
}
