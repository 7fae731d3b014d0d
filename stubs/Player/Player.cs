// The start, standing in for the Unity player: builds the first scene, starts the backend
// stand-in and runs the frame loop with typed commands.
public static class Player
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
