/*
 * Fills an existing style sheet from source text.
 */
namespace Turbine.Unity.Styling
{
  public interface IStyleSheetParser
  {
    void PopulateFromString(IStyleSheet styleSheet, string source);
  }
}
