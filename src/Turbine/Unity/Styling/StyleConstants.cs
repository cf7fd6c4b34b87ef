/*
 * Holds the prefix that marks a property name as a style class toggle, as in css.selected.
 */
namespace Turbine.Unity.Styling
{
  public static class StyleConstants
  {
    public const string CssStylePropertyPrefix = "css.";
  }
}
