/*
 * Offers a lazily created shared RigourToolKit whose Build reads a target's runtime type and hands
 * back a new RigourMemSet.
 */
using DranoBex.Runtime.Rigour;
using DranoBex.Runtime.CustomEditor.MacroMonoAttribute;
using Object = UnityEngine.Object;


namespace DranoBex.Runtime.Rigour
{
    public class RigourToolKit : IRigourUtil
    {
        private static RigourToolKit _currentKit;

        public static RigourToolKit CurrentKit { get => _currentKit ??= new RigourToolKit(); }

        public RigourMemSet Build(object target)
        {
            // Throws NullReferenceException when target is null.
            var type = target.GetType();
            type.GetMembers();

            return new RigourMemSet();
        }
    }
}
