// Stand-in for the game's Assembly-CSharp, which these machines lack: only the type the companion
// uses.
namespace TH20
{
    public class App
    {
    }
}
