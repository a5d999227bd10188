/*
 * An event for the activity state machine that carries a string id.
 */
namespace Zenlelio.Micro.FiniteStateMachine
{
    public class ActivityTrigger : FsmEvent
    {
        private string id;

        public ActivityTrigger(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }
    }
}
