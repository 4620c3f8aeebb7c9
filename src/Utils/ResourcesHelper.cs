/*
 * Singleton front for resource loading that sends Load to the injected IResources; Inject must run
 * before the first Load.
 */
namespace BraroNia.Services.Accounts.Utils
{
    public class ResourcesHelper : Singleton<ResourcesHelper>, IResources, Inject<IResources>
    {
        public T Load<T>(string resPath) where T : class
        {
            return _resources.Load<T>(resPath);
        }

        public void Inject(IResources t)
        {
            _resources = t;
        }

        private IResources _resources;
    }
}
