/*
 * Supplies the real objects to Program.MainImpl: one Logger created at construction and shared,
 * plus a new Parameters and a new CidUpdater on each call.
 */
using Evtenia.CloudMigration.Coordinator;


namespace Evtenia.CloudMigration.CommandLine
{
    public class ObjectFactory: IObjectFactory
    {
        public ObjectFactory()
        {
            Logger = new Logger();
        }

        public ILogger Logger { get; private set; }

        public IParameters CreateParameters()
        {
            return new Parameters();
        }

        public ICidUpdater CreateCidUpdater()
        {
            return new CidUpdater(null);
        }
    }
}
