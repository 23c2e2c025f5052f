using System.Windows.Controls;

namespace DittoDirector
{
    /// <summary>
    /// The app's standard button.
    /// </summary>
    public class StandardDittoButton : Button
    {
    }
}
