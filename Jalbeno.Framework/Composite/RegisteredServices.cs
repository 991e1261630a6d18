// Services that Jalbenov4Utilities registers and no operation of this back end calls.

namespace Jalbeno.Framework.Composite
{
    /// <summary>
    /// Each interface here declares no members and each class only implements it, so resolving one
    /// yields an object with nothing to call beyond the members of object.
    /// </summary>
    public interface IValidationService { }
    public class ValidationService : IValidationService { }

    public interface INotificationService { }
    public class NotificationService : INotificationService { }
}

namespace Jalbeno.Framework.Composite.Events
{
    public interface IEventAggregator { }
    public class EventAggregator : IEventAggregator { }
}

namespace Jalbeno.Framework.Converter
{
    public interface IConverterContext { }
    public class ConverterContext : IConverterContext { }

    public interface IConverterConditionSerializerService { }
    public class ConverterConditionSerializerService : IConverterConditionSerializerService { }
}

namespace Jalbeno.Framework.Converter.Interfaces
{
    /// <summary>
    /// Two unconstrained type parameters that no member uses.
    /// </summary>
    public interface IConverterFactory<TData, TConverter> { }
}

namespace Jalbeno.Framework.Interfaces
{
    /// <summary>
    /// XmlSerializerService adds nothing to ISerializerService; neither has members.
    /// </summary>
    public interface ISerializerService { }
    public class XmlSerializerService : ISerializerService { }
}

namespace Jalbeno.Framework.Authentication.Services
{
    public interface IUserService { }
    public class UserService : IUserService { }
}

namespace Jalbeno.Framework.Common
{
    /// <summary>
    /// Empty like the rest: the class has only its implicit parameterless constructor.
    /// </summary>
    public interface IServiceProxyWrapperFactory { }
    public class ServiceProxyWrapperFactory : IServiceProxyWrapperFactory { }
}
