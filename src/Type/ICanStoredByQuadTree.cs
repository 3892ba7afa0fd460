/*
 * Implemented by objects that report Rect bounds for quad-tree storage.
 */
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    public interface ICanStoredByQuadTree
    {
        Rect QuadTreeDiscernRectRange();
    }
}
