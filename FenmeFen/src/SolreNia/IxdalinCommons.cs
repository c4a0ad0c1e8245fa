using System;

namespace SolreNia
{
    public class IxdalinCommons
    {
        /// <summary>
        /// The shared top node that the plug-ins of this group are placed under.
        /// </summary>
        public static readonly Guid IxdalinTopNode = new Guid("3d0f2c6e-8a41-4b7e-9c55-1f6a2e4b7d90");
    }
}
