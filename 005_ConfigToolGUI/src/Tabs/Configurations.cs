/*
 * Seven empty subclasses of ContainerConfigurationBase that add no members and differ only by
 * type. XmlInclude on the base lists all seven, so XmlSerializer can read and write each one where
 * the base type is declared.
 */
namespace ConfigToolGUI.Tabs
{
    public class Rs232ContainerConfiguration : ContainerConfigurationBase
    {    
    }

    public class BasicContainerConfiguration : ContainerConfigurationBase
    {    
    }

    public class ServerContainerConfiguration : ContainerConfigurationBase
    {    
    }

    public class AreaContainerConfiguration : ContainerConfigurationBase
    {    
    }

    public class NetworkContainerConfiguration : ContainerConfigurationBase
    {    
    }
    
    public class CanContainerConfiguration : ContainerConfigurationBase
    {    
    }
    
    public class XconfigContainerConfiguration : ContainerConfigurationBase
    {    
    }
}
