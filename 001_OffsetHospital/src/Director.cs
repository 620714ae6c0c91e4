/*
 * Keeps the App passed to the most recent Tick and drops that reference on Shutdown.
 */
namespace OffsetHospital
{
    public sealed class Director
    {
        public int Error;
        public TH20.App App;

        public void Tick(TH20.App app)
        {
            App = app;
        }

        public void Shutdown()
        {
            App = null;
        }
    }
}
