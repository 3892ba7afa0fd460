namespace DranoBex.Runtime.Rigour
{
    // The element type of RigourMemSet; nothing reads a member's contents yet.
    public class RigourMember
    {
    }
}
