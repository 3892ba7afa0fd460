/*
 * Marks methods with a GameStartLoadType. When none is passed to the constructor, the
 * parameterless one selects AfterSceneLoad.
 */
using System;

namespace DranoBex.Runtime.CustomEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class GameStartLoadAttribute : Attribute
    {
        public GameStartLoadType loadType;

        public GameStartLoadAttribute()
        {
            loadType = GameStartLoadType.AfterSceneLoad;
        }
        public GameStartLoadAttribute(GameStartLoadType type)
        {
            loadType = type;
        }
    }
}
