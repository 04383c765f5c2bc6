/*
 * Caches one WPF ResourceDictionary per assembly name and looks up strings by key in it.
 * AddResources must run for an assembly before GetLocalizedString can find anything for it;
 * otherwise the lookup returns null.
 */
using System.Collections.Generic;
using System.Windows;

namespace PluginUtil
{
    public static class LocalizationHelper
    {
        private static Dictionary<string, ResourceDictionary> _Resources = new Dictionary<string, ResourceDictionary>();
        /// <param name="assemblyName">单元类库程序集名称。也即单元类库程序集基础名称加上 .dll 扩展解析，例如 CitectAlarmPropertyValues.dll。也即组件类库名+后缀扩展</param>
        /// <param name="relativePathToResourceDictionaryXaml">资源xaml文件路径，相对路径。例如 Controls/Lang/PropertyValues.zh-CN.xaml。配置文件相对路径一般在Lang目录下，目录主要用于区分文字语言,目录+类库名+区分语言标识</param>
        public static void AddResources(string assemblyName, string relativePathToResourceDictionaryXaml)
        {
            // Only the first dictionary registered for an assembly name is kept, so a later call
            // with another xaml path is ignored.
            if (!_Resources.ContainsKey(assemblyName))
            {
                // Leading slashes or backslashes are trimmed so the path joins cleanly after
                // "component/", e.g. "Asm.dll;component/Lang/Strings.xaml".
                _Resources.Add(assemblyName, Application.LoadComponent(new System.Uri(assemblyName + ";component/" + relativePathToResourceDictionaryXaml.TrimStart('/', '\\'), System.UriKind.Relative)) as ResourceDictionary);
            }
        }
        public static string GetLocalizedString(string assemblyName, string key)
        {
            string localizedString = null;

            if (_Resources != null && _Resources.ContainsKey(assemblyName))
            {
                // A missing key or a non-string value gives null.
                localizedString = _Resources[assemblyName][key] as string;
            }

            return localizedString;
        }
    }
}
