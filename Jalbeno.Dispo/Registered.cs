// Services that Jalbenov4Utilities registers and no operation of this back end calls.

namespace Jalbeno.Dispo.Activities
{
    /// <summary>
    /// Interface and class both declare no members, so a resolved IActivityService offers nothing
    /// beyond the members of object.
    /// </summary>
    public interface IActivityService { }
    public class ActivityService : IActivityService { }

    /// <summary>
    /// Nine groupings implement the same memberless interface, so they can be told apart only by
    /// their type.
    /// </summary>
    public interface IActivityListGrouping { }
    public class ActivityGroupingProduction : IActivityListGrouping { }
    public class ActivityGroupingMonth : IActivityListGrouping { }
    public class ActivityGroupingDate : IActivityListGrouping { }
    public class ActivityGroupingDayOfWeek : IActivityListGrouping { }
    public class ActivityGroupingSubscriptionsName : IActivityListGrouping { }
    public class ActivityGroupingSubscriptionsSort : IActivityListGrouping { }
    public class ActivityGroupingSubSubscriptionsName : IActivityListGrouping { }
    public class ActivityGroupingStages : IActivityListGrouping { }
    public class ActivityGroupingStageGroups : IActivityListGrouping { }
}

namespace Jalbeno.Dispo.Appointments
{
    /// <summary>
    /// Two pairs, each an empty interface with a class that implements it and adds nothing.
    /// </summary>
    public interface IAppointmentService { }
    public class AppointmentService : IAppointmentService { }
    public interface IPersonAppointmentRepository { }
    public class PersonAppointmentRepository : IPersonAppointmentRepository { }
}

namespace Jalbeno.Dispo.WebCalendar
{
    public interface IWebCalendarService { }
    public class WebCalendarService : IWebCalendarService { }
    public interface IWebCalendarDataProviderManager { }
    public class WebCalendarDataProviderManager : IWebCalendarDataProviderManager { }
    /// <summary>
    /// Two providers share the empty IWebCalendarDataProvider; neither declares members of its own.
    /// </summary>
    public interface IWebCalendarDataProvider { }
    public class PublicActivityWebCalendarDataProvider : IWebCalendarDataProvider { }
    public class PersonalAppointmentsWebCalendarProvider : IWebCalendarDataProvider { }
}

namespace Jalbeno.Dispo.Cast
{
    /// <summary>
    /// Memberless like the rest: the class has only its implicit parameterless constructor.
    /// </summary>
    public interface ICastAndPersStatusPlanService { }
    public class CastAndPersStatusPlanService : ICastAndPersStatusPlanService { }
}

namespace Jalbeno.Dispo.Plan
{
    /// <summary>
    /// Same shape: an empty interface and a class that implements it with no members.
    /// </summary>
    public interface IActivityListCreator { }
    public class ActivityListCreator : IActivityListCreator { }
}
