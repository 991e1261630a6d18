using Common.Logging;
using Unity.Builder;
using Unity.Strategies;

namespace Jalbeno.Framework.Logging.Unity
{
    /// <summary>
    /// Lets a container inject Common.Logging's ILog: each class it builds gets a logger named after its own
    /// type.
    /// </summary>
    public class LogExtension : global::Unity.Extension.UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.Add(new LogStrategy(), global::Unity.Builder.UnityBuildStage.PreCreation);
        }

        private class LogStrategy : BuilderStrategy
        {
            public override void PreBuildUp(ref BuilderContext context)
            {
                if (context.Type == typeof(ILog))
                {
                    context.Existing = LogManager.GetLogger(context.DeclaringType ?? typeof(ILog));
                    context.BuildComplete = true;
                }
            }
        }
    }
}
