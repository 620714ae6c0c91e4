// Does the patched game's part and no more: the patched MainScript.Update calls Mod.Tick with the
// game's App every frame, and the patched OnApplicationQuit calls Mod.Shutdown just before
// App.Destroy().
using OffsetHospital;

var app = new TH20.App();
for (int frame = 0; frame < 3; frame++)
{
    Mod.Tick(app);
}
Console.WriteLine("After 3 frames: Error " + Mod.Director.Error + ", App is the app: " + (Mod.Director.App == app));
Mod.Shutdown();
Console.WriteLine("After shutdown: Error " + Mod.Director.Error + ", App is the app: " + (Mod.Director.App == app));
