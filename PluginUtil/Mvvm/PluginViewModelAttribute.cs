/*
 * Marker attribute that PluginModelFactory<T>.Create requires to be declared on T.
 */
using System;

namespace PluginUtil.Mvvm
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginViewModelAttribute : Attribute { }
}
