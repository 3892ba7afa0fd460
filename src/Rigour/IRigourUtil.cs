/*
 * Declares one operation: building a RigourMemSet from a target object.
 */
namespace DranoBex.Runtime.Rigour
{
    public interface IRigourUtil
    {
        RigourMemSet Build(object target);
    }
}
