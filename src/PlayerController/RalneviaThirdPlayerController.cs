using UnityEngine;

namespace DranoBex.Runtime.PlayerController
{
    /// <summary>
    /// Adds no members; all behaviour comes from RalneviaCharactorController.
    /// </summary>
    public class RalneviaThirdPlayerController : RalneviaCharactorController
    {
        /// <summary>
        /// Explicit parameterless constructor only chains to the base constructor.
        /// </summary>
        public RalneviaThirdPlayerController():base()
        {
        }
    }
}
