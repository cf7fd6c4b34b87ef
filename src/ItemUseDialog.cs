/*
 * Drives a dialog that uses some quantity of an item. Setting Item or Quantity rebuilds the body
 * text, and setting Item also sets the header to the item's localized name. Initialize sets Item
 * and then resets Quantity to 1, which rebuilds the text again. The confirm command is created
 * once and uses the item with the Quantity current at the moment it runs.
 */
using Turbine.ComponentModel;

using GameClient;
using GameShared;
using Turbine.Threading.Deferrable;

public class ItemUseDialog : NotificationObject, IInitializable
{
    private string bodyText;
    private ItemModelEntry item;
    private int minValue = 1;
    private string headerText;
    private int quantity = 1;
    /// <summary>
    /// This is localized when the object is constructed, so LocalizationService.Current must
    /// already be available at that point.
    /// </summary>
    private string confirmText = LocalizationService.Current.Get("BUTTON_USE");
    private ICommand confirmDialogCommand;

    public string BodyText
    {
        get { return this.bodyText; }
        set { SetProperty(ref this.bodyText, value, "BodyText"); }
    }

    public ItemModelEntry Item
    {
        get { return item; }
        set
        {
            SetProperty(ref item, value, "Item");
            UpdateBodyText();
            // This reads this.Item after it has been stored, so the header always matches the item
            // just assigned.
            this.HeaderText = LocalizationService.Current.Get(this.Item.ItemStaticData.Name);
        }
    }

    public int MinValue
    {
        get { return minValue; }
        set { SetProperty(ref minValue, value, "MinValue"); }
    }

    public string HeaderText
    {
        get { return headerText; }
        set { SetProperty(ref headerText, value, "HeaderText"); }
    }

    private void UpdateBodyText()
    {
        var itemGainedText = string.Empty;
        // When the item grants another item, the granted amount scales with Quantity. For example,
        // a grant of 5 with a Quantity of 3 shows 15.
        if (this.Item.ItemStaticData.ItemGained != null)
        {
            var gainedItemStaticData = StaticDataProvider.Get<ItemTable>().Get(this.Item.ItemStaticData.ItemGained.Item);
            itemGainedText = string.Format(LocalizationService.Current.Get("USE_ITEM_OBTAINED_TEXT"),
                LocalizationService.Current.Get(gainedItemStaticData.Name),
                this.Item.ItemStaticData.ItemGained.Quantity * this.Quantity);
        }

        this.BodyText = string.Format(LocalizationService.Current.Get("USE_ITEM_BASE_TEXT"),
            Quantity, LocalizationService.Current.Get(item.ItemStaticData.Name));
        // The text is written twice, so listeners see two changes. The gained line is appended
        // after a newline, and that line is empty when the item grants nothing.
        this.BodyText = string.Format("{0}\n{1}", BodyText, itemGainedText);
    }

    public int Quantity
    {
        get { return quantity; }
        set
        {
            SetProperty(ref quantity, value, "Quantity");
            UpdateBodyText();
        }
    }

    public string ConfirmText
    {
        get { return confirmText; }
        set { SetProperty(ref confirmText, value, "ConfirmText"); }
    }

    public void Initialize(object arg, object panelType)
    {
        this.Item = (ItemModelEntry) arg;
        // Assigning Quantity after Item rebuilds the body text with a quantity of 1, even if a
        // previous use left a different value.
        this.Quantity = 1;
    }

    public ICommand ConfirmDialogCommand
    {
        get
        {
            this.confirmDialogCommand = this.confirmDialogCommand ?? new PromiseCommand(arg =>
            {
                return UseItem();
            });

            return this.confirmDialogCommand;
        }
    }

    private IPromise UseItem()
    {
        return this.Item.UseItem(this.Quantity);
    }
}
