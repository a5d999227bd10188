// Stand-in for the device host's immersion unit (feed and removal pump, fresh and used fluid level): keeps the pump positions it is sent to and reports the fluid levels it is given.
using System.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ImmersionController : LightPathDevice
    {
        public ImmersionController()
        {
        }

        public ImmersionController(ComponentId componentId)
            : base(componentId)
        {
        }

        public new ImmersionControllerConfiguration Configuration
        {
            get { return base.Configuration as ImmersionControllerConfiguration; }
        }

        public int FeedPumpPosition
        {
            get { return GetParameterValue(TargetParameters, "FeedPumpPosition", FeedPumpActualPosition); }
            set { SetParameterValue(TargetParameters, "FeedPumpPosition", value); }
        }

        public string FeedPumpPositionName
        {
            get { return GetParameterValue(TargetParameters, "FeedPumpPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "FeedPumpPositionName", value); }
        }

        public int FeedPumpActualPosition
        {
            get { return GetParameterValue(ActualParameters, "FeedPumpPosition", 0); }
        }

        public int RemovalPumpPosition
        {
            get { return GetParameterValue(TargetParameters, "RemovalPumpPosition", RemovalPumpActualPosition); }
            set { SetParameterValue(TargetParameters, "RemovalPumpPosition", value); }
        }

        public string RemovalPumpPositionName
        {
            get { return GetParameterValue(TargetParameters, "RemovalPumpPositionName", string.Empty); }
            set { SetParameterValue(TargetParameters, "RemovalPumpPositionName", value); }
        }

        public int RemovalPumpActualPosition
        {
            get { return GetParameterValue(ActualParameters, "RemovalPumpPosition", 0); }
        }

        /// <summary>
        /// Reading of the fresh fluid level sensor, in the unit of its configuration.
        /// </summary>
        public double FreshFluidLevelActualPosition
        {
            get { return GetParameterValue(ActualParameters, "FreshFluidLevelPosition", 0.0); }
        }

        public double UsedFluidLevelActualPosition
        {
            get { return GetParameterValue(ActualParameters, "UsedFluidLevelPosition", 0.0); }
        }

        /// <summary>
        /// The feed pump element at the pump's actual position, null where none is configured.
        /// </summary>
        public ChangerElementConfiguration GetCurrentFeedPumpItem()
        {
            return Configuration == null ? null : Configuration.ChangerElementsFeedPumpChanger.FirstOrDefault(e => e.Position == FeedPumpActualPosition);
        }

        public ChangerElementConfiguration GetCurrentRemovalPumpItem()
        {
            return Configuration == null ? null : Configuration.ChangerElementsRemovalPumpChanger.FirstOrDefault(e => e.Position == RemovalPumpActualPosition);
        }

        /// <summary>
        /// The actual value of parameter "XPosition" is shown as property "XActualPosition".
        /// </summary>
        public override string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            if (actualParameter && parameterName.EndsWith("Position"))
            {
                return parameterName.Substring(0, parameterName.Length - "Position".Length) + "ActualPosition";
            }

            return base.GetPropertyMapping(componentId, parameterName, actualParameter);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ImmersionControllerConfiguration();
        }
    }
}
