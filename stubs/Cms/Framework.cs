/*
 * Stand-in for the CMS host: initializable modules and the engine that runs them in dependency
 * order, service location, logging, the localization service that reads the language XML files
 * embedded in the loaded assemblies, the shell paths and protected modules, and menu items.
 */
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Framework
{
    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);

        void Uninitialize(InitializationEngine context);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute(params Type[] dependencies) : Attribute
    {
        public Type[] Dependencies { get; } = dependencies;
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// Finds the [InitializableModule] classes of the loaded assemblies and initializes each after
    /// the modules it depends on.
    /// </summary>
    public class InitializationEngine
    {
        private readonly List<IInitializableModule> _initialized = new();

        public void Initialize()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.GetCustomAttribute<InitializableModuleAttribute>() != null && typeof(IInitializableModule).IsAssignableFrom(t));
            var done = new HashSet<Type>();
            foreach (var type in types)
            {
                Run(type, done);
            }
        }

        private void Run(Type type, HashSet<Type> done)
        {
            if (!done.Add(type))
            {
                return;
            }

            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies))
            {
                Run(dependency, done);
            }

            var module = (IInitializableModule)Activator.CreateInstance(type)!;
            module.Initialize(this);
            _initialized.Add(module);
        }

        public void Uninitialize()
        {
            foreach (var module in Enumerable.Reverse(_initialized))
            {
                module.Uninitialize(this);
            }

            _initialized.Clear();
        }
    }

    [InitializableModule]
    public class InitializationModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}

namespace EPiServer.ServiceLocation
{
    public interface IServiceLocator
    {
        T GetInstance<T>() where T : notnull;
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; } = null!;

        public static void SetServiceProvider(IServiceProvider services) => Current = new ProviderLocator(services);

        private sealed class ProviderLocator(IServiceProvider services) : IServiceLocator
        {
            public T GetInstance<T>() where T : notnull => services.GetRequiredService<T>();
        }
    }

    /// <summary>A service resolved from the locator on first use.</summary>
    public struct Injected<T> where T : notnull
    {
        private T? _service;

        public T Service => _service ??= ServiceLocator.Current.GetInstance<T>();
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Information(string message);
    }

    public static class LogManager
    {
        /// <summary>
        /// Every logger here writes to the console, whatever the configuration, while the platform
        /// sends its messages through the configured logging.
        /// </summary>
        public static ILogger GetLogger(Type type) => new ConsoleLogger(type.FullName ?? type.Name);

        private sealed class ConsoleLogger(string name) : ILogger
        {
            public void Information(string message) => Console.WriteLine($"info: {name}: {message}");
        }
    }
}

namespace EPiServer.Framework.Localization
{
    /// <summary>
    /// Reads every embedded resource ending in .xml whose root is &lt;languages&gt;. A key such as
    /// "/talnetor/menu/overview" is the path below the &lt;language&gt; element.
    /// </summary>
    public class LocalizationService
    {
        /// <summary>
        /// The files are read once, when the service is built. GetString then takes the first
        /// language element that holds the key, whatever the current UI culture, while the platform
        /// picks the language of the current culture.
        /// </summary>
        private readonly List<XElement> _languages = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => a.GetManifestResourceNames().Where(n => n.EndsWith(".xml")).Select(a.GetManifestResourceStream))
            .Select(stream => XDocument.Load(stream!).Root!)
            .Where(root => root.Name == "languages")
            .SelectMany(root => root.Elements("language"))
            .ToList();

        /// <summary>Returns the text for the key, or the key itself when no file holds it.</summary>
        public virtual string GetString(string resourceKey) =>
            _languages.Select(l => l.XPathSelectElement("." + resourceKey)?.Value).FirstOrDefault(v => v != null) ?? resourceKey;
    }
}

namespace EPiServer.Shell
{
    public static class Paths
    {
        public static string ProtectedRootPath { get; set; } = "/EPiServer/";

        public static IList<ModuleDetails> Modules { get; set; } = new List<ModuleDetails>();

        /// <summary>The URL of a resource in the protected module that holds the given type.</summary>
        public static string ToResource(Type moduleType, string moduleRelativeResourcePath)
        {
            var module = Modules.First(m => m.Assemblies.Contains(moduleType.Assembly.GetName().Name!));
            return $"{ProtectedRootPath}{module.Name}/{moduleRelativeResourcePath}";
        }
    }

    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class ShellInitialization : IInitializableModule
    {
        /// <summary>
        /// Both bodies are empty here, so depending on this module only orders initialization and
        /// sets nothing up, unlike the platform's shell module.
        /// </summary>
        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleDetails
    {
        public string Name { get; set; } = string.Empty;

        public List<string> Assemblies { get; set; } = new();
    }

    public class ProtectedModuleOptions
    {
        public List<ModuleDetails> Items { get; } = new();
    }
}

namespace EPiServer.Shell.Navigation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MenuItemAttribute(string menuPath) : Attribute
    {
        public string MenuPath { get; } = menuPath;
        public string? Text { get; set; }
        public string? TextResourceKey { get; set; }
        public int SortIndex { get; set; }
    }
}
