// Stand-in for the front-office program's plugin API: the attributes that the plugin uses.
using System;

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module that the host checks when the plugin registers a payment system.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
