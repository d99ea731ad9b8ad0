/*
 * Marks a method, possibly more than once, with a RequiresValidIS2 flag that the constructor sets
 * from its argument.
 */
using System;

namespace Selmetra.Thermography.SmartView.Base.RenderingEngine
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ValidIS2Required : Attribute
    {
        /// <summary>
        /// The true default never survives construction, because the only constructor overwrites
        /// it.
        /// </summary>
        private bool requiresValidIS2 = true;

        public bool RequiresValidIS2
        {
            get
            {
                return requiresValidIS2;
            }
            set
            {
                requiresValidIS2 = value;
            }
        }

        public ValidIS2Required(bool requires)
        {
            RequiresValidIS2 = requires;
        }
    }
}
