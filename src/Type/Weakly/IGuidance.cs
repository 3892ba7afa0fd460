/*
 * Declares a parameterless Guidance method alongside a readable and writable IsAlreadyAwake flag.
 */
namespace DranoBex.Runtime.Type.Weakly
{
    public interface IGuidance
    {
        bool IsAlreadyAwake { get; set; }
        void Guidance();
    }
}
