/*
 * Declares a grid type whose constructor takes no arguments and sets no state.
 */
namespace DranoBex.Runtime.RalneviaComponent.UserInterface
{
    public class OstracizeGrid
    {
        public OstracizeGrid()
        {

        }
    }
}
