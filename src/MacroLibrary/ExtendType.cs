namespace DranoBex.Runtime.MacroLibrary
{
    public static class ExtendType
    {
        // Values below zero become zero.
        public static int Max0(int value) => value < 0 ? 0 : value;
    }
}
