/*
 * Creates configuration containers by kind and keeps one loaded set of them for the tabs. The
 * factory maps each enum value to a container class. ConfigurationKeeper loads all containers once
 * from an IConfigurationLoader and records, per tab object, which container classes that tab
 * supports. A tab's request for a container type returns the loaded containers only when that
 * exact type was registered for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigToolGUI.Tabs
{
    public enum ContainerConfigurationTypes
    {
        BasicConfiguration,
        ServerConfiguration,
        NetworkConfiguration,
        AreaConfiguration,
        CanConfiguration,
        Rs232Configuration,
        XConfigConfiguration
    }

    public static class ContainerConfigurationFactory
    {
        public static ContainerConfigurationBase CreateConfigurationContainer(ContainerConfigurationTypes type)
        {
            switch (type)
            {
                case ContainerConfigurationTypes.BasicConfiguration:
                    return new BasicContainerConfiguration();
                case ContainerConfigurationTypes.ServerConfiguration:
                    return new ServerContainerConfiguration();
                case ContainerConfigurationTypes.NetworkConfiguration:
                    return new NetworkContainerConfiguration();
                case ContainerConfigurationTypes.AreaConfiguration:
                    return new AreaContainerConfiguration();
                case ContainerConfigurationTypes.CanConfiguration:
                    return new CanContainerConfiguration();
                case ContainerConfigurationTypes.Rs232Configuration:
                    return new Rs232ContainerConfiguration();
                // Any value not matched above gives an Xconfig container, XConfigConfiguration
                // included, and so does an undefined value cast from an int.
                default:
                    return new XconfigContainerConfiguration();
            }
        }
    }

    /// <summary>
    /// Source of the configuration containers the keeper holds.
    /// </summary>
    public interface IConfigurationLoader
    {
        List<ContainerConfigurationBase> LoadConfiguration();
    }

    /// <summary>
    /// Holds every configuration container the loader gives and hands each tab the containers of
    /// the kinds it registered.
    /// </summary>
    public class ConfigurationKeeper
    {
        private readonly List<ContainerConfigurationBase> _configurations;
        private readonly Dictionary<object, List<Type>> _supportedConfigs = new Dictionary<object, List<Type>>();

        public ConfigurationKeeper(IConfigurationLoader loader)
        {
            // The loader runs only here, so the keeper serves the list as it was at construction.
            _configurations = loader.LoadConfiguration();
        }

        public void RegisterSupportedConfigs(object tab, IEnumerable<ContainerConfigurationBase> supportedContainers)
        {
            // The tab is the dictionary key by its own equality, and only the containers' runtime
            // types are kept. Registering the same tab again replaces its earlier list.
            _supportedConfigs[tab] = supportedContainers.Select(container => container.GetType()).ToList();
        }

        public IEnumerable<T> GetListOfAvailableConfigurations<T>(object tab) where T : ContainerConfigurationBase
        {
            List<Type> supported;
            // The check is an exact type match. Example: a tab registered with a
            // ServerContainerConfiguration instance asking for ServerContainerConfiguration gets
            // every such loaded container. Asking for a base type, or asking from an unregistered
            // tab, gives an empty sequence.
            if (!_supportedConfigs.TryGetValue(tab, out supported) || !supported.Contains(typeof(T)))
            {
                return Enumerable.Empty<T>();
            }
            return _configurations.OfType<T>();
        }
    }
}
