using System;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public static class DynamicVNCreator
    {
        /// <summary>
        /// A new interface configuration of the class named after the hardware type.
        /// </summary>
        public static VectorInterfaceConfiguration CreateInstance(string hwName)
        {
            var type = typeof(VectorInterfaceConfiguration).Assembly.GetType(typeof(VectorInterfaceConfiguration).Namespace + "." + hwName, true);
            return (VectorInterfaceConfiguration)Activator.CreateInstance(type);
        }
    }
}
