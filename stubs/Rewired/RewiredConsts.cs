// Stand-in for the RewiredConsts class file Rewired generates from its editor data; only the map categories the game uses.
namespace RewiredConsts
{
    public static class Category
    {
        public const int Default = 0;
        public const int UI = 1;
    }
}
