// Stand-in for Path Creator (PathCreation): the path space and the end-of-path choice the examples use.
namespace PathCreation
{
    public enum PathSpace
    {
        xyz
    }

    public enum EndOfPathInstruction
    {
        Loop
    }
}
