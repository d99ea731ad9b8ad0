using System.Reflection;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    /// <summary>
    /// A request method of the rendering engine, registered by its name, and whether it needs an
    /// image in the request arguments (from its ValidIS2Required attribute).
    /// </summary>
    internal class RequestMethod
    {
        private readonly MethodInfo method;
        private readonly bool requiresIS2;

        public RequestMethod(MethodInfo method, bool requiresIS2)
        {
            this.method = method;
            this.requiresIS2 = requiresIS2;
        }

        public MethodInfo Method
        {
            get { return method; }
        }

        public bool RequiresIS2
        {
            get { return requiresIS2; }
        }
    }
}
